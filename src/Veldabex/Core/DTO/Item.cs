/*
 * Holds one item's stored fields as plain settable properties with no logic or checks; nullable
 * fields start as null, other numbers as 0 and bools as false.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// The stored data of a learning item in one version.
    /// </summary>
    public class Item
    {
        public Guid Id { get; set; }
        public Guid MandatorId { get; set; }
        public int Version { get; set; }
        public string LearningContent { get; set; }
        public string Tag { get; set; }
        public string Tag2 { get; set; }
        public string Title { get; set; }
        public string TitleForLearners { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A plain int rather than the ItemType enum, so nothing here limits it to that enum's
        /// values.
        /// </summary>
        public int ItemTypeId { get; set; }
        /// <summary>
        /// These flags are int, unlike the bool flags further down, so they are read and compared
        /// as numbers.
        /// </summary>
        public int IsExternal { get; set; }
        public int IsVisibleInEducationCard { get; set; }
        public int IsAvailableForLearners { get; set; }
        public int LanguageId { get; set; }
        public int EducationTime { get; set; }
        public int CanRescore { get; set; }
        public int CanRescoreAfterExpiration { get; set; }
        public int RightGlobal { get; set; }
        public int IsReadonly { get; set; }
        public int IsLinkGenerated { get; set; }
        public int IsInfoLinkGenerated { get; set; }
        public Guid? ImageFileId { get; set; }
        /// <summary>
        /// These two flags are byte, a third type besides int and bool, so assigning an int
        /// variable to them needs a cast.
        /// </summary>
        public byte IsRateable { get; set; }
        public byte ShowRatingFromOthers { get; set; }
        public bool IsAvailableForEduCatalog { get; set; }
        public bool IsRestrictedByTargetGroup { get; set; }
        public decimal Costs { get; set; }
        public string CancellationPolicy { get; set; }
        public string Requirements { get; set; }
        public Guid? ContactId { get; set; }
        public bool IsPermissionRequired { get; set; }
        public int MaximumParticipants { get; set; }
        public int? RatingReminderWeeks { get; set; }
        public Guid? FirstReminderVariantTemplateId { get; set; }
        public Guid? ManagerFirstReminderNotificationVariantId { get; set; }
        /// <summary>
        /// Recipients are an int while the neighbouring reminder links are nullable Guids, so a
        /// missing recipient setting reads as 0, not null.
        /// </summary>
        public int ManagerFirstReminderNotificationRecipients { get; set; }
        public Guid? SecondReminderVariantTemplateId { get; set; }
        public Guid? ManagerSecondReminderNotificationVariantId { get; set; }
        public int ManagerSecondReminderNotificationRecipients { get; set; }
        public Guid? ExpirationReminderVariantTemplateId { get; set; }
        public Guid? BeginReminderVariantTemplateId { get; set; }
        public string ContentOwner { get; set; }
        public string InfoUrl { get; set; }
        public Guid? CertificateId { get; set; }
        public int? LearningTypeId { get; set; }
        public int? OverrideInitialMonths { get; set; }
        public int? OverrideSpanMonths { get; set; }
        public int? OverrideAlertSpanMonths { get; set; }
        /// <summary>
        /// Byte? caps this span at 255 weeks, while the month spans above are int?.
        /// </summary>
        public byte? Override2ndAlertSpanWeeks { get; set; }
        public int? RequalificationPeriodType { get; set; }
        public int? RequalificationSpanMonths { get; set; }
        /// <summary>
        /// Defaults to NoCertification, the enum's 0 value, when never set.
        /// </summary>
        public CertificationType CertificationType { get; set; }
        /// <summary>
        /// CertYearlyInterval is byte? (0 to 255) and CertYearlyStartYear short? (up to 32767),
        /// narrower than the int fields around them.
        /// </summary>
        public byte? CertYearlyInterval { get; set; }
        public short? CertYearlyStartYear { get; set; }
        public int OwnerId { get; set; }
        public string TrainerInfo { get; set; }
        public int? DeleteAfterYears { get; set; }
    }
}
