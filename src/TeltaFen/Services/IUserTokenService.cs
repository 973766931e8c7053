namespace TeltaFen.Services
{
    /// <summary>
    /// Issues session tokens for users and reads them back; VerifyUserToken gives null for a bad or
    /// expired token.
    /// </summary>
    public interface IUserTokenService
    {
        string ComputeUserToken(UserToken user, int expirySeconds = 0);

        UserToken VerifyUserToken(string token);
    }
}
