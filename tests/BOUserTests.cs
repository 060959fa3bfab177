/*
 * Tests BOUser's comparers on in-memory models: two users from NewUser compare equal with equal
 * hash codes, a null custom attribute list keeps them equal, and a changed contact, GDV attribute
 * or organisation unit value makes them differ.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Core.API;
using Xunit;

namespace Tests
{
    public class BOUserTests
    {
        /// <summary>
        /// Each call builds new objects, so changing one user leaves the others untouched.
        /// </summary>
        private static UserModel NewUser()
        {
            var attributes = new BOUser.GDV.UserAttributes { UserId = 7, BDL = true, AgentStatusCodeKey = "A" };
            return new UserModel
            {
                Id = 7,
                FirstName = "Ann",
                LastName = "Lee",
                Mandator_Id = new Guid("11111111-2222-3333-4444-555555555555"),
                OrganisationUnits = new Dictionary<Guid, int> { { Guid.Empty, 1 } },
                BusinessContact = new BOUser.ContactData { UserId = 7, Type = ApiUserContactType.Business, CountryValue = BOUser.ContactData.Country.D, Town = "Bonn" },
                GDVAttributes = attributes,
                CustomAttributes = new string[0],
                AssignedTargetGroups = new List<int> { 1, 2 }
            };
        }

        [Fact]
        public void ComparersTellEqualUsersFromDifferentOnes()
        {
            var comparer = BOUser.UserViewComparer;
            var first = NewUser();
            var second = NewUser();
            Assert.True(comparer.Equals(first, second));
            Assert.Equal(comparer.GetHashCode(first), comparer.GetHashCode(second));

            second.CustomAttributes = null;
            Assert.True(comparer.Equals(first, second));

            // Changing only the town makes the contact comparer differ, and the user comparer
            // follows it.
            second.BusinessContact.Town = "Köln";
            Assert.False(BOUser.ContactDataComparer.Equals(first.BusinessContact, second.BusinessContact));
            Assert.False(comparer.Equals(first, second));

            var third = NewUser();
            third.GDVAttributes.TPBasis = true;
            Assert.False(BOUser.UserAttributesComparer.Equals(first.GDVAttributes, third.GDVAttributes));
            Assert.False(comparer.Equals(first, third));

            var fourth = NewUser();
            // Same key, new value: the dictionary's values take part in the comparison, not just
            // its keys.
            fourth.OrganisationUnits[Guid.Empty] = 2;
            Assert.False(comparer.Equals(first, fourth));
            // Comparing with null returns false rather than throwing.
            Assert.False(comparer.Equals(first, null));
        }
    }
}
