/*
 * COM-visible entry point that activates, checks and deactivates function numbers by saving
 * machine-bound codes in the config-file store. IsActive is true only when the stored code
 * decrypts on this machine to the same number.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Zendeza.Common.CodeRW
{
    [ClassInterfaceAttribute(ClassInterfaceType.None), ComSourceInterfaces(typeof(ICodec))]
    public class Codec : ICodec
    {
        /// <summary>
        /// Created along with each Codec, so construction fails if the install-location registry
        /// keys are missing.
        /// </summary>
        IActivationStore _store = new ConfigFileActivationStore();

        public Codec()
        {
        }

        public void Activate(Int32 functionNumber)
        {
            String val = ActivationCodes.CreateActivationCode(functionNumber);
            _store.Save(functionNumber, val);
        }

        public Boolean IsActive(Int32 functionNumber)
        {
            String readVal = _store.Load(functionNumber);
            Int32 functionFromVal = ActivationCodes.ParseActivationCode(readVal);
            return functionFromVal == functionNumber;
        }

        public void Deactivate(Int32 functionNumber)
        {
            _store.Remove(functionNumber);
        }
    }
}
