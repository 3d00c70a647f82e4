namespace Zendeza.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (messages and header values of EegHeader4Helper).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Zendeza.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string MsgIncorrectHeaderDataFormat
        {
            get { return ResourceManager.GetString("MsgIncorrectHeaderDataFormat", Culture); }
        }

        internal static string MsgHeaderWritingAborted
        {
            get { return ResourceManager.GetString("MsgHeaderWritingAborted", Culture); }
        }

        internal static string MsgRefParamIsNull
        {
            get { return ResourceManager.GetString("MsgRefParamIsNull", Culture); }
        }

        internal static string MsgParamsCountMustBeLessOrEqual
        {
            get { return ResourceManager.GetString("MsgParamsCountMustBeLessOrEqual", Culture); }
        }

        internal static string MsgInvalidHeaderFormat
        {
            get { return ResourceManager.GetString("MsgInvalidHeaderFormat", Culture); }
        }

        internal static string MsgInvalidHeaderStructure
        {
            get { return ResourceManager.GetString("MsgInvalidHeaderStructure", Culture); }
        }

        internal static string MsgInvalidVersionHeader
        {
            get { return ResourceManager.GetString("MsgInvalidVersionHeader", Culture); }
        }

        internal static string MsgInvalidFileInsideHeaderFormat
        {
            get { return ResourceManager.GetString("MsgInvalidFileInsideHeaderFormat", Culture); }
        }

        internal static string StonemanStateFileName
        {
            get { return ResourceManager.GetString("StonemanStateFileName", Culture); }
        }

        internal static string StonemanFileNameExt
        {
            get { return ResourceManager.GetString("StonemanFileNameExt", Culture); }
        }

        internal static string StonemanCheckHeaderString
        {
            get { return ResourceManager.GetString("StonemanCheckHeaderString", Culture); }
        }
    }
}
