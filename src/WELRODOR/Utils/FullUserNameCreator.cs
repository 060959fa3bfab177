using System.Runtime.InteropServices;
using WELRODOR.Utils.Extensions;


namespace WELRODOR.Utils
{
    [ComVisible(true)]
    public class FullUserNameCreator
    {
        /// <summary>
        /// Null arguments throw on Trim or RemoveTextBefore. For example, " Ann ", "Lee",
        /// "DOM\\alee" gives "Lee, Ann (alee)", with the last name placed first.
        /// </summary>
        public static string Create(string firstName, string lastName, string logonName)
        {
            firstName = firstName.Trim();
            lastName = lastName.Trim();

            // Whatever comes before a backslash, such as a domain prefix, is dropped.
            string logon = logonName.RemoveTextBefore("\\");
            string fullName = string.Empty;
            if (lastName != string.Empty)
            {
                if (firstName == string.Empty)
                {
                    fullName = lastName;
                }
                else
                {
                    fullName = string.Format("{0}, {1}", lastName, firstName);
                }
            }
            else
            {
                fullName = firstName;
            }

            // If both names and the logon are empty, the result is an empty string. If only the
            // logon is present, the result is " (logon)" with a leading space.
            if (logon != string.Empty)
            {
                fullName = string.Format("{0} ({1})", fullName, logon);
            }

            return fullName;
        }
    }
}
