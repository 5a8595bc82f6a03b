/*
 * Stores a user profile as JSON under the "userProfile" key.
 */
using System;
using Android.Content;
using Newtonsoft.Json;

namespace Velrevel.shared.Classes
{
    public class UserProfile
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Sex { get; set; }
        public string Photo { get; set; }
        public string PhotoBig { get; set; }
        public DateTime Birthdate { get; set; }
        public string Phone { get; set; }

        /// <summary>
        /// Only queues the value; the caller must apply or commit the editor.
        /// </summary>
        public void Save(ISharedPreferencesEditor edit)
        {
            edit.PutString("userProfile", JsonConvert.SerializeObject(this));
        }

        public static UserProfile Load(ISharedPreferences pref)
        {
            // The default "null" deserializes to null, so Load returns null when nothing was
            // saved.
            return JsonConvert.DeserializeObject<UserProfile>(pref.GetString("userProfile", "null"));
        }
    }
}
