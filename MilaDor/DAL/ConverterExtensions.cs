/*
 * Maps a backend profile object onto a local profile row ready to be stored.
 */
namespace MilaDor.DAL
{
    public static class ConverterExtensions
    {
        public static MainRepository.DbUserProfile ToRegisteredUser(this LearnAzureBackend.Models.Profile userProfile)
        {
            // Only five columns are filled; id stays 0, so the insert assigns the key, and every
            // other column keeps its default.
            return new MainRepository.DbUserProfile()
            {
                full_name = userProfile.FullName,
                email = userProfile.Email,
                profile_id = userProfile.ProfileId.ToString(),
                location = userProfile.Country,
                token = userProfile.Token
            };
        }
    }
}
