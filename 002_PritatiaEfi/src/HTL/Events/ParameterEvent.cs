/*
 * Holds the id of a parameter. It is set once in the constructor and exposed read-only through
 * Parameter.
 */
using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Events
{

    public class ParameterEvent
    {
        private readonly UInt32 _parameterId;

        internal ParameterEvent(Guid session, UInt32 parameter)
        {
            _parameterId = parameter;

        }

        public UInt32 Parameter { get { return _parameterId; } }


    }
}
