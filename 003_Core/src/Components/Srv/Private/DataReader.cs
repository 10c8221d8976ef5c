namespace Core.Components.Srv.Private
{
    using System;
    using System.Text;

    /// <summary>
    /// Used to read data
    /// </summary>
    internal class DataReader
    {
        #region Constants and Fields

        /// <summary>
        /// Data read
        /// </summary>
        private readonly byte[] data;

        /// <summary>
        /// Position in data read
        /// </summary>
        private int position;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataReader"/> class
        /// </summary>
        /// <param name="data">Data read</param>
        public DataReader(byte[] data)
        {
            this.data = data;
            this.position = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataReader"/> class
        /// </summary>
        /// <param name="data">Data read</param>
        /// <param name="position">Position read</param>
        public DataReader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Read an UInt16
        /// </summary>
        /// <returns>UInt16 value</returns>
        public ushort ReadUInt16()
        {
            // Big-endian: the first byte is the high byte. Example: 0x01 0xBB gives 443.
            return (ushort)((this.ReadByte() << 8) | this.ReadByte());
        }

        /// <summary>
        /// Read an UInt32
        /// </summary>
        /// <returns>UInt32 value</returns>
        public uint ReadUInt32()
        {
            return ((uint)this.ReadUInt16() << 16) | this.ReadUInt16();
        }

        /// <summary>
        /// Read bytes from data
        /// </summary>
        /// <param name="length">Amount of bytes to read</param>
        /// <returns>The bytes read</returns>
        public byte[] ReadBytes(int length)
        {
            byte[] ret = new byte[length];
            for (int i = 0; i < length; i++)
            {
                ret[i] = this.ReadByte();
            }

            return ret;
        }

        /// <summary>
        /// Read domain name
        /// </summary>
        /// <returns>Domain name</returns>
        public string ReadDomainName()
        {
            var ret = new StringBuilder();
            // Compression pointers are followed only when they point before the start of this
            // name; a forward or self pointer ends the name instead, which prevents loops.
            int start = this.position;
            int byteFetch = 0;
            // A reader past the end of the data yields 0, so a truncated name ends quietly instead
            // of throwing.
            while ((byteFetch = this.ReadByte()) != 0)
            {
                // The top two bits being set marks a 14-bit pointer. Example: 0xC0 0x0C jumps to
                // offset 12.
                if ((byteFetch & 0xC0) == 0xC0)
                {
                    int jumpTo = ((byteFetch & 0x3F) << 8) | this.ReadByte();
                    if (jumpTo >= start)
                    {
                        break;
                    }

                    // A fresh reader is used so this reader's position stays just after the two
                    // pointer bytes.
                    DataReader jumpReader = new DataReader(this.data, jumpTo);
                    ret.Append(jumpReader.ReadDomainName());
                    // A pointer always ends the name, so the labels before it are prefixed to the
                    // name it points to.
                    return ret.ToString();
                }
                else
                {
                    while (byteFetch > 0)
                    {
                        // Each byte is mapped straight to a char, with no text decoding.
                        ret.Append(this.ReadChar());
                        byteFetch--;
                    }

                    ret.Append('.');
                }
            }

            if (ret.Length > 0)
            {
                return ret.ToString();
            }

            // The root or an empty name is returned as "." so the result is never empty.
            return ".";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Read a single byte
        /// </summary>
        /// <returns>A byte value</returns>
        private byte ReadByte()
        {
            // Reading past the end returns 0 instead of throwing, so ReadUInt16 and ReadBytes
            // silently pad a short packet with zeros.
            if (this.position >= this.data.Length)
            {
                return 0;
            }

            return this.data[this.position++];
        }

        /// <summary>
        /// Read a single char
        /// </summary>
        /// <returns>A char value</returns>
        private char ReadChar()
        {
            return (char)this.ReadByte();
        }

        #endregion
    }
}
