// Stand-in for the PCLCrypto package, which can't be had here: the MD5 hash the app takes and the
// algorithm factories the Android library reads, handed on to System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Md5,
    }

    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface IAsymmetricKeyAlgorithmProviderFactory { }

    public interface ISymmetricKeyAlgorithmProviderFactory { }

    public interface IMacAlgorithmProviderFactory { }

    public interface IKeyDerivationAlgorithmProviderFactory { }

    public interface IKeyDerivationParametersFactory { }

    public static class WinRTCrypto
    {
        static readonly Factory Instance = new Factory();

        public static IHashAlgorithmProviderFactory HashAlgorithmProvider => Instance;
        public static IAsymmetricKeyAlgorithmProviderFactory AsymmetricKeyAlgorithmProvider => Instance;
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider => Instance;
        public static IMacAlgorithmProviderFactory MacAlgorithmProvider => Instance;
        public static IKeyDerivationAlgorithmProviderFactory KeyDerivationAlgorithmProvider => Instance;
        public static IKeyDerivationParametersFactory KeyDerivationParameters => Instance;

        /// <summary>
        /// Implements only the hash factory's member; every other factory interface is empty here,
        /// whereas PCLCrypto's factories open algorithms and build keys.
        /// </summary>
        class Factory : IHashAlgorithmProviderFactory, IAsymmetricKeyAlgorithmProviderFactory, ISymmetricKeyAlgorithmProviderFactory,
            IMacAlgorithmProviderFactory, IKeyDerivationAlgorithmProviderFactory, IKeyDerivationParametersFactory
        {
            /// <summary>
            /// Ignores the algorithm argument and always hands out MD5, where PCLCrypto opens the
            /// algorithm named.
            /// </summary>
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Md5Provider();
        }

        class Md5Provider : IHashAlgorithmProvider
        {
            public byte[] HashData(byte[] data)
            {
                using (var md5 = MD5.Create())
                {
                    return md5.ComputeHash(data);
                }
            }
        }
    }
}
