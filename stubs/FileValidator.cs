// Stand-in for the Evritra.CertificateValidation library, which cannot be had: it checks a file's
// Authenticode signature with Mono.Security against the running user's trusted roots.
using Mono.Security.Authenticode;

namespace Evritra.CertificateValidation;

public enum TrustStatus { TRUSTED, NOT_TRUSTED }

public static class FileValidator
{
    public static TrustStatus GetTrustStatus(string filePath)
    {
        AuthenticodeDeformatter deformatter = new AuthenticodeDeformatter(filePath);
        // IsTrusted() checks the signer's chain only; Reason 0 means the signed digest matches the file.
        if (deformatter.IsTrusted() && deformatter.Reason == 0)
            return TrustStatus.TRUSTED;
        return TrustStatus.NOT_TRUSTED;
    }
}
