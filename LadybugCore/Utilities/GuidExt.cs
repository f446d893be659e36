using System;

namespace LadybugCore.Utilities
{
    public static class GuidExt
    {
        /// <summary>
        /// Byte-wise xor of two GUIDs.
        /// </summary>
        public static Guid Xor(this Guid a, Guid b)
        {
            byte[] x = a.ToByteArray();
            byte[] y = b.ToByteArray();
            for (int i = 0; i < x.Length; i++)
            {
                x[i] ^= y[i];
            }
            return new Guid(x);
        }

        /// <summary>
        /// A distinct GUID for each instance number, the same on every run.
        /// </summary>
        public static Guid Instance(this Guid baseGuid, int instance)
        {
            byte[] x = baseGuid.ToByteArray();
            // The bytes are in machine order and are xored into the first four bytes. Instance 0
            // returns baseGuid, and different instance numbers always give different GUIDs.
            byte[] n = BitConverter.GetBytes(instance);
            for (int i = 0; i < n.Length; i++)
            {
                x[i] ^= n[i];
            }
            return new Guid(x);
        }
    }
}
