/*
 * Builds an RSACryptoServiceProvider from a PEM stream by reading one object with BouncyCastle's
 * PemReader and converting it to .NET RSAParameters. A full key pair supplies its private CRT
 * parameters, and a bare RSA key supplies its own parameters.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Pritatia.Efi.Activation
{
    public class PritatiaCryptoService
    {
        public static RSACryptoServiceProvider CreateRSACryptoServiceProvider(Stream keyDataStream)
        {
            var keyReader = new PemReader(new StreamReader(keyDataStream));
            var keyPairObject = keyReader.ReadObject();

            var rsaKeyParameters = new RSAParameters();
            // A key pair is read from a private key PEM, and only its private half is converted,
            // which includes the public modulus and exponent.
            if (keyPairObject is Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)
            {
                rsaKeyParameters = Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)(keyPairObject as Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair).Private);
            }
            else if (keyPairObject is Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)
            {
                rsaKeyParameters = Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(keyPairObject as RsaKeyParameters);
            }
            
            var rsaCryptoServiceProvider = new RSACryptoServiceProvider();
            rsaCryptoServiceProvider.ImportParameters(rsaKeyParameters);

            return rsaCryptoServiceProvider;
        }
    }
}
