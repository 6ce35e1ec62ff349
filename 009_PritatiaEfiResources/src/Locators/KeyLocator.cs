using System;
using System.IO;
using System.Linq;

using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Resources.Locators
{
    /// <summary>
    /// Encapsulates public and private keys when needed in relevant modules.
    /// </summary>
    /// <remarks>
    /// Because private keys live in PritatiaUser space, they are handled via direct resource path instead of here.
    /// </remarks>
    internal class KeyLocator : IKeyLocator
    {
        private string _pritatiaPubKeyDir;
        internal KeyLocator()
        {
            _pritatiaPubKeyDir = System.IO.Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "keys");
            // Creating the key folder here means a public key path always has an existing parent
            // folder.
            Directory.CreateDirectory(_pritatiaPubKeyDir);
        }

        /// <inheritdoc cref="IKeyLocator.LocatePublicKey(string)">
        public IPritatiaResource LocatePublicKey(string keyName)
        {
            return new FileResource(new Uri(System.IO.Path.Combine(_pritatiaPubKeyDir, keyName)), true);
        }

        /// <inheritdoc cref="IKeyLocator.LocateKey(string)">
        public IPritatiaResource LocateKey(string keyPath)
        {
            // The existence check runs first, so a missing file reports the path instead of the
            // extension error.
            return File.Exists(keyPath)
                     ? keyPath.Split('.').Last() == "pem"
                            ? new FileResource(new Uri(keyPath), true)
                            : throw new ArgumentException("Path should point to a \".pem\" key file.")
                     : throw new ArgumentException("Key does not exist at path: " + keyPath);
        }
    }
}
