using PCLCrypto;

namespace GARBEVEL.Library.Droid.Util
{
    /// <summary>
    /// Crypto platform.
    /// </summary>
    public class CryptoPlatform : Library.Util.ICryptoPlatform
    {
        /// <summary>
        /// Gets the asymmetric key algorithm provider factory.
        /// </summary>
        /// <value>The asymmetric key algorithm provider factory.</value>
        public PCLCrypto.IAsymmetricKeyAlgorithmProviderFactory AsymmetricKeyAlgorithmProviderFactory { get { return PCLCrypto.WinRTCrypto.AsymmetricKeyAlgorithmProvider; } }

        /// <summary>
        /// Gets the symmetric key algorithm provider factory.
        /// </summary>
        /// <value>The symmetric key algorithm provider factory.</value>
        public PCLCrypto.ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProviderFactory { get { return PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider; } }

        /// <summary>
        /// Gets the hash algorithm provider factory.
        /// </summary>
        /// <value>The hash algorithm provider factory.</value>
		public PCLCrypto.IHashAlgorithmProviderFactory HashAlgorithmProviderFactory { get { return PCLCrypto.WinRTCrypto.HashAlgorithmProvider; } }
                
        /// <summary>
        /// Gets the mac algorithm provider factory.
        /// </summary>
        /// <value>The mac algorithm provider factory.</value>
        public PCLCrypto.IMacAlgorithmProviderFactory MacAlgorithmProviderFactory { get { return PCLCrypto.WinRTCrypto.MacAlgorithmProvider; } }

        /// <summary>
        /// Gets the key derivation algorithm provider factory.
        /// </summary>
        /// <value>The key derivation algorithm provider factory.</value>
        public PCLCrypto.IKeyDerivationAlgorithmProviderFactory KeyDerivationAlgorithmProviderFactory { get { return PCLCrypto.WinRTCrypto.KeyDerivationAlgorithmProvider; } }

        /// <summary>
        /// Gets the key derivation parameters factory.
        /// </summary>
        /// <value>The key derivation parameters factory.</value>
        public PCLCrypto.IKeyDerivationParametersFactory KeyDerivationParametersFactory { get { return PCLCrypto.WinRTCrypto.KeyDerivationParameters; } }
    }
}
