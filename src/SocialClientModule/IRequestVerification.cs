/*
 * Contravariant in T, so a verifier for a base type can serve derived request models.
 */
namespace SocialClientModule
{
    public interface IRequestVerification<in T>
    {
        bool IsRequestVerified { get; }

        bool VerifyRequestModel(T requestModel);
    }
}
