/*
 * Keeps setup values in internal fields that code in the same assembly fills in directly. Each
 * value is exposed unchanged through a read-only SetupInfo property. Nothing here checks or
 * converts them.
 */
using System;

namespace Havok.Vdb
{
    internal class SetupInfoImpl : SetupInfo
    {
        /// <summary>
        /// These fields are internal so assembly code can write them, because the properties have
        /// no setters; until assigned they stay zero, false or null.
        /// </summary>
        internal Int32 _Protocol;
        /// <summary>
        /// Nothing here keeps MinProtocol at or below Protocol.
        /// </summary>
        internal Int32 _MinProtocol;
        internal Int32 _SdkVersion;
        internal string _PlatformString;
        internal string _CompilerString;
        internal Int32 _PointerSize;
        internal bool _IsLittleEndian;

        public virtual int Protocol
        {
            get
            {
                return _Protocol;
            }
        }
        public virtual int MinProtocol
        {
            get
            {
                return _MinProtocol;
            }
        }
        public virtual int SdkVersion
        {
            get
            {
                return _SdkVersion;
            }
        }
        public virtual string PlatformString
        {
            get
            {
                return _PlatformString;
            }
        }
        public virtual string CompilerString
        {
            get
            {
                return _CompilerString;
            }
        }
        public virtual int PointerSize
        {
            get
            {
                return _PointerSize;
            }
        }
        public virtual bool IsLittleEndian
        {
            get
            {
                return _IsLittleEndian;
            }
        }
    }
}
