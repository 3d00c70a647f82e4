/*
 * Exposes a COM dispatch interface that switches a numbered function on, reports whether it is
 * active, and switches it off.
 */
using System;
using System.Runtime.InteropServices;

namespace Zendeza.Common.CodeRW
{
    /// <summary>
    /// COM interface of Codec.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICodec
    {
        void Activate(Int32 functionNumber);
        Boolean IsActive(Int32 functionNumber);
        void Deactivate(Int32 functionNumber);
    }
}
