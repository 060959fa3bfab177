using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.ListEntries;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Handles training items related functions for data acquisition,
    /// listing, translations, changes, enactments, and search functionality.
    /// </summary>
    public sealed partial class BOItems : IItemData
    {
        /// <summary>
        /// Retrieves a list of educational time-based item tiles for a given user and mandator,
        /// with optional filters for qualification ID and item type.
        /// </summary>
        /// <param name="userId">The ID of the current user</param>
        /// <param name="mandatorId">The mandator ID</param>
        /// <param name="pageIndex">The page index for pagination (0-based)</param>
        /// <param name="recordsPerPage">Maximum number of records per page</param>
        /// <param name="itemType">Item type filter (optional)</param>
        /// <param name="qualificationId">Qualification ID filter (optional, nullable Guid)</param>
        /// <param name="nowReadyForScore">Flag to filter for items ready for scoring</param>
        /// <param name="resourceString">Delegate function to resolve localization strings</param>
        /// <param name="urlRoot">Base URL root for image path resolution</param>
        /// <param name="requestUrl">Request URL for generating links</param>
        /// <returns>List of <see cref="EducationTimeTileEntry"/> matching the given filters</returns>
        public static List<EducationTimeTileEntry> GetEducationTimeItemTileEntries(
            int userId, 
            Guid mandatorId, 
            int pageIndex, 
            int recordsPerPage, 
            ItemType itemType, 
            Guid? qualificationId, 
            int nowReadyForScore,
            Func<string, string> resourceString,
            string urlRoot,
            Uri requestUrl)
        {
            var mandator = BOMandator.GetMandator(mandatorId);

            // The enum values are sent as plain integers, because the dbo.typeIntList table-valued
            // parameter takes one int column named "value".
            var itemTypes = mandator.AvailableItemTypesForQualifications.Cast<int>();

            var parameters = new DynamicParameters(new
            {
                user_id = userId,
                mandator_id = mandatorId,
                pageIndex,
                recordsPerPage,
                itemType,
                qualification_id = qualificationId,
                nowReadyForScore,
                availableItemTypes = DbUtil.ConvertToDataTable(itemTypes, "value").AsTableValuedParameter("dbo.typeIntList")
            });

            parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);

            // Loaded once, outside the row projection, so every row's link generator shares this
            // user and its mandator.
            var appUser = AppUser.Get(userId, false);

            using (IDbConnection connection = Database.CreateConnection())
            {
                connection.Open();

                // The buffered query reads all rows before the connection closes, and ToList runs
                // the row projection inside the using block as well.
                return connection.Query(
                    "sp_TileEducationTimeItems",
                    parameters,
                    null,
                    true,
                    Database.CommandTimeout,
                    CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        // Converting a dynamic null to Guid throws, so every returned row must
                        // carry an id.
                        Guid id = x.id;

                        // A row without an image file yields a null image URL.
                        string imageUrl = x.image_file_id != null
                            ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true)
                            : null;

                        // A missing type becomes ItemType.Unknown. The same numeric value is later
                        // cast to LinkedObjectType, so the link relies on the two enums sharing
                        // numbers.
                        ItemType tileItemType = x.itemType_id != null
                            ? (ItemType)CommonHelper.GetInt(x.itemType_id.ToString())
                            : ItemType.Unknown;

                        // A missing learning time is shown as 0.
                        int educationTime = CommonHelper.GetInt(x.educationTime, 0);

                        int? trainingOpenAmount = CommonHelper.GetInt(x.trainingCount);

                        DateTime? availableFrom = CommonHelper.GetDate(x.availableFrom);

                        // One Info link generator is built per row, keyed by the item id and its
                        // type.
                        var linker = LinkerFactory.CreateGenerator(new LinkSpecification
                        {
                            LinkedObjectId = id,
                            LinkedObjectType = (LinkedObjectType)tileItemType,
                            LinkType = ItemLinkType.Info
                        }, appUser.Mandator, appUser, requestUrl, urlRoot, false, null);

                        return new EducationTimeTileEntry(
                            resourceString,
                            id,
                            tileItemType,
                            imageUrl,
                            x.titleForLearner.ToString(),
                            x.description,
                            linker.GenerateLink(),
                            educationTime,
                            availableFrom,
                            trainingOpenAmount);
                    })
                    .ToList();
            }
        }
    }
}
