/*
 * Gives shared code the platform's PCLCrypto factories: one each for asymmetric, symmetric, hash,
 * MAC and key-derivation providers, plus the factory for key-derivation parameters.
 */
using PCLCrypto;

namespace GARBEVEL.Library.Util
{
    /// <summary>
    /// The platform's cryptography providers.
    /// </summary>
    public interface ICryptoPlatform
    {
        IAsymmetricKeyAlgorithmProviderFactory AsymmetricKeyAlgorithmProviderFactory { get; }

        ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProviderFactory { get; }

        IHashAlgorithmProviderFactory HashAlgorithmProviderFactory { get; }

        IMacAlgorithmProviderFactory MacAlgorithmProviderFactory { get; }

        IKeyDerivationAlgorithmProviderFactory KeyDerivationAlgorithmProviderFactory { get; }

        IKeyDerivationParametersFactory KeyDerivationParametersFactory { get; }
    }
}
