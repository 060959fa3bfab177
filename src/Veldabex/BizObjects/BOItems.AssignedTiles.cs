/*
 * Loads one page of the tiles assigned to a user by calling the stored procedure
 * sp_TileAssignedItems with paging values and optional topic-area, item-type and status filters.
 * Each returned row becomes a DirectAssignedTileEntry with an image URL, parsed start and end
 * dates and an info link built for the row's item type. The user is loaded once and shared by
 * every row for its mandator and resource strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Veldabex.Core.Enums;
using System.Web;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Web.ViewModel;
using Veldabex.Web.ViewModel.Enums;
using Veldabex.Web.ViewModel.ListEntries;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : IItemData
    {
        public static List<DirectAssignedTileEntry> GetAssignedItemTileEntries(
            int userId,
            Guid? mandatorId,
            int pageIndex,
            int recordsPerPage,
            string urlRoot,
            Uri requestUrl,
            Guid? topicAreaId = null,
            ItemType? itemType = ItemType.All,
            List<ProgressState> statusFilter = null)
        {
            // A null statusFilter is passed as null; otherwise the progress states become a
            // one-column "value" table sent as dbo.typeIntList, so two states give a two-row
            // table.
            var parameters = new DynamicParameters(new
            {
                userId,
                mandatorId,
                pageIndex,
                recordsPerPage,
                topicAreaId,
                itemType = itemType == ItemType.All ? null : itemType, // Wenn der Wert von "itemType" ItemType.All entspricht,  übergeben wir NULL an Sp
                statusFilter = statusFilter?.Cast<int>().ToList().ConvertToDataTable("value")
                    .AsTableValuedParameter("dbo.typeIntList"),
            });

            parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);

            // Loaded once before the query so that every row reuses the same user and resource
            // lookup.
            var appUser = AppUser.Get(userId);
            Func<string, string> resource = appUser.ResourceString;

            using (var conn = Database.CreateConnection())
            {
                conn.Open();

                // ToList runs inside the using block, so all rows are projected before the
                // connection is disposed.
                return conn.Query(
                        "sp_TileAssignedItems",
                        parameters,
                        commandTimeout: Database.CommandTimeout,
                        commandType: CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        Guid id = x.id;
                        // A row without an image file gets a null image URL instead of a file
                        // link.
                        string imageUrl = x.image_file_id != null ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true) : null;
                        // A missing item type falls back to ItemType.All, and that value is then
                        // cast to LinkedObjectType for the link.
                        ItemType tileItemType = x.itemType_id != null ? (ItemType)WELRODOR.Utils.CommonHelper.GetInt(x.itemType_id.ToString()) : ItemType.All;
                        // Dates go through their string form to CommonHelper.GetDate, and a null
                        // column stays null.
                        DateTime? startDate = x.startDate != null ? WELRODOR.Utils.CommonHelper.GetDate(x.startDate.ToString()) : (DateTime?)null;
                        DateTime? endDate = x.endDate != null ? WELRODOR.Utils.CommonHelper.GetDate(x.endDate.ToString()) : (DateTime?)null;

                        var linkGenerator = LinkerFactory.CreateGenerator(new LinkSpecification
                        {
                            LinkedObjectId = id,
                            LinkedObjectType = (LinkedObjectType)tileItemType,
                            LinkType = ItemLinkType.Info
                        }, appUser.Mandator, appUser, requestUrl, urlRoot);

                        return new DirectAssignedTileEntry(
                            id,
                            tileItemType,
                            imageUrl,
                            x.titleForLearner,
                            x.info,
                            linkGenerator.GenerateLink(),
                            startDate,
                            endDate,
                            resource);
                    })
                    .ToList();
            }
        }
    }
}
