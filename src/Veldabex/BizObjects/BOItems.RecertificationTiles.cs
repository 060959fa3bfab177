/*
 * Loads one page of recertification item tiles for a user by calling the stored procedure
 * sp_TileRecertificationItems, then maps each returned row to a RecertificationItemTileEntry with
 * an image URL, an info link and expiration data. The user is loaded once and reused for every
 * row's link generator and localization.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using Dapper;
using WELRODOR.Utils;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.I18n;
using Veldabex.Web.ViewModel.ListEntries;

#endregion

namespace Veldabex.BizObjects
{
    /// <summary>
    /// This class represents the business object for all Items.
    /// </summary>
    public sealed partial class BOItems : IItemData
    {
        

        public static List<RecertificationItemTileEntry> GetRecertificationItemTileEntries(int userId, Guid mandatorId, int pageIndex,
            int recordsPerPage, int expirationState, string urlRoot, Uri requestUrl)
        {
            var user = AppUser.Get(userId, false);
            // The allowed types come from the loaded user's MandantId, not from the mandatorId
            // argument, which is only passed on to the procedure.
            var allowedCertificationTypes = BOExpiredItems.GetAllowedCertificationTypesForMandator(user.MandantId);
            // The anonymous object's property names become the procedure's parameter names; the
            // certification types go as a one-column table "value" of type dbo.typeIntList.
            var obj =
                new
                {
                    userId = userId,
                    mandatorId = mandatorId,
                    pageIndex = pageIndex,
                    recordsPerPage = recordsPerPage,
                    expirationState = expirationState,
                    allowedCertificationTypes =
                        DbUtil.ConvertToDataTable(allowedCertificationTypes.Cast<int>(), "value").AsTableValuedParameter("dbo.typeIntList")
                };

            var parameters = new DynamicParameters(obj);
            // The procedure also gets an Int32 output parameter for the record count, while this
            // method returns only the mapped rows.
            parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);

            using (IDbConnection db = Database.CreateConnection())
            {
                db.Open();
                // ToList maps all rows inside the using block, so every row is built while the
                // connection is still open.
                return db.Query("sp_TileRecertificationItems", parameters,
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        var id = (Guid)x.id;
                        // A row without an image file id yields a null image URL.
                        string imageUrl = x.image_file_id != null
                            ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true)
                            : null;
                        // A null type becomes ItemType.Unknown, and the same numeric value is cast
                        // to LinkedObjectType for the info link.
                        ItemType type = x.itemType_id != null
                            ? (ItemType)CommonHelper.GetInt(x.itemType_id.ToString())
                            : ItemType.Unknown;
                        var link =
                            LinkerFactory.CreateGenerator(
                                    new LinkSpecification
                                    {
                                        LinkedObjectId = id, LinkedObjectType = (LinkedObjectType)type, LinkType = ItemLinkType.Info
                                    },
                                    user.Mandator, user, requestUrl, urlRoot)
                                .GenerateLink();

                        DateTime? validTo = CommonHelper.GetDate(x.expirationDate);
                        // A missing state falls back to the enum's zero value.
                        ExpirationStates validState = x.expirationState != null
                            ? (ExpirationStates)CommonHelper.GetInt(x.expirationState)
                            : default(ExpirationStates);

                        // The localization supplies the user's short date format for the
                        // expiration date.
                        var localization = new Localization(user.ResourceString);

                        return new RecertificationItemTileEntry(typeof(RecertificationItemTileEntry), id, type, imageUrl,
                            x.titleForLearner.ToString(), x.description, link, validTo, validState,
                            localization.ShortDateOnlyFormat);

                    })
                    .ToList();

            }
        }
    }
}
