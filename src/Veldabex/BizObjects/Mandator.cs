using System;
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Core.Localization;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// A mandator (tenant) and its settings, read from tblMandators.
    /// </summary>
    public class Mandator
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool TrainingsMultiMandator { get; set; }

        /// <summary>
        /// The pattern for new items' tags, with {currentYear}, {itemType}, {itemTitleMax24} and
        /// {nnnn}; null or empty for none.
        /// </summary>
        public string ItemAutoTagPattern { get; set; }

        public Guid DefaultOrganisationUnit { get; set; }
        public int DefaultLanguageId { get; set; }
        public bool EducationCardDisplayHistoryOfLearningPrograms { get; set; }
        public bool EducationCardDisplayHistoryOfTest { get; set; }
        public bool EducationCardDisplayHistoryOfTrainings { get; set; }
        public bool EducationCardDisplayHistoryOfDocuments { get; set; }
        public bool EducationCardDisplayHistoryOfModules { get; set; }

        /// <summary>
        /// The item types that count toward qualifications.
        /// </summary>
        public IEnumerable<ItemType> AvailableItemTypesForQualifications { get; set; }

        /// <summary>
        /// The text of a resource key, from the embedded Strings.resx.
        /// </summary>
        public string ResourceString(string key)
        {
            return LocaleManager.GetString(key);
        }

        /// <summary>
        /// Whether this is the mandator with the given id.
        /// </summary>
        public bool Equals(Guid id)
        {
            return Id == id;
        }
    }
}
