/*
 * Builds the byte message for a feature activation from an ECU's product id, ECU version, serial
 * number, date code and a feature id. The constructor only stores these values, and
 * BuildSignatureMessage lays them out in a fixed order: four identity words, the feature id, three
 * zero words, then the 32-byte salt. The result is always 64 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;

namespace Pritatia.Efi.Activation
{
    /// <summary>
    /// Numeric feature codes; this type is not used in this file, where the constructor takes a
    /// plain uint feature id.
    /// </summary>
    public enum ActivationFeature : ulong 
    {
        INVALID_FEATURE = 0,
        V5_TRACTION_CONTROL = 1,
    };

    public class FeatureActivation
    {
        private uint _productId;
        private uint _ecuVersion;
        private uint _serialNum;
        private uint _datecode;
        private uint _featureId;

        public FeatureActivation(uint featureId, uint productId = 0, uint serialNum = 0, uint ecuVersion = 0, uint datecode = 0)
        {
            _featureId = featureId;
            _productId = productId;
            _serialNum = serialNum;
            _datecode = datecode;
            _ecuVersion = ecuVersion;
        }

        static readonly Byte[] _pritatia_msg_salt = new Byte[32] 
        {  
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        };

        public Byte[] BuildSignatureMessage()
        {
            var bufferList = new List<Byte[]>();

            bufferList.Add(BitConverter.GetBytes(_productId));
            bufferList.Add(BitConverter.GetBytes(_ecuVersion));
            bufferList.Add(BitConverter.GetBytes(_serialNum));
            bufferList.Add(BitConverter.GetBytes(_datecode));

            // Reversing each 4-byte array on little-endian hosts writes the four identity words in
            // big-endian order whatever the host.
            if (BitConverter.IsLittleEndian)
            {
                for (int j = 0; j < bufferList.Count; ++j)
                {
                    bufferList[j] = bufferList[j].Reverse().ToArray();
                }
            }

            
            // This is added after the reversal loop, so the feature id and the three zero words
            // that follow keep the host's byte order.
            bufferList.Add(BitConverter.GetBytes(_featureId));

            /* fill in remaining features */
            bufferList.Add(BitConverter.GetBytes((uint)0));
            bufferList.Add(BitConverter.GetBytes((uint)0));
            bufferList.Add(BitConverter.GetBytes((uint)0));

            bufferList.Add(_pritatia_msg_salt);

            // The total is the sum of the parts: 4 words of 4 bytes, then 4 more words of 4 bytes,
            // plus 32 salt bytes, giving 64.
            int totalBytes = 0;

            foreach (Byte[] bytes in bufferList)
                totalBytes += bytes.Length;

            int pos = 0;
            var msg = new Byte[totalBytes];

            foreach (Byte[] bytes in bufferList)
            {
                // Each part is copied in list order, so the byte order of the message follows the
                // order of the Add calls above.
                System.Buffer.BlockCopy(bytes, 0, msg, pos, bytes.Length);
                pos += bytes.Length;
            }

            return msg;
        }
    }
}
