/*
 * Builds the education-card history tiles for one user by running the sp_TileEducationCard stored
 * procedure and turning each returned row into an EducationHistoryTileEntry. The mandator's
 * settings supply the language and the flags that choose which kinds of history the procedure
 * includes. urlRoot turns image file ids into URLs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using System.Web;
using WELRODOR.Utils;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel;
using Veldabex.Web.ViewModel.ListEntries;

namespace Veldabex.BizObjects
{
    // BOItems_EducationCardLogic
    public partial class BOItems
    {   
        #region GetEducationHistoryItemTileEntries

        public static List<EducationHistoryTileEntry> GetEducationHistoryItemTileEntries(int userId, Guid mandatorId, int recordsPerPage, Func<string, string> resourceString, string urlRoot)
        {
            var mandator = BOMandator.GetMandator(mandatorId);

            // Dapper takes the parameter names from the anonymous object's property names, so
            // renaming a member here changes what the procedure receives.
            var parameters = new DynamicParameters(new { userId, mandatorId, languageId= mandator.DefaultLanguageId, recordsPerPage, mandator.EducationCardDisplayHistoryOfLearningPrograms, mandator.EducationCardDisplayHistoryOfTest, mandator.EducationCardDisplayHistoryOfTrainings, mandator.EducationCardDisplayHistoryOfDocuments, mandator.EducationCardDisplayHistoryOfModules });
            parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);
            
            AppUser.Get(userId, false);
            
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                // Rows come back as dynamic, so each column below is looked up by name at runtime.
                // ToList reads every row before the connection is disposed.
                return conn.Query("sp_TileEducationCard", parameters, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).Select(x =>
                {
                    Guid itemId = x.item_id;
                    Guid id = x.id;
                    // A null version or image id becomes null rather than throwing; other values
                    // are converted through their string form.
                    int? version = x.version != null ? CommonHelper.GetInt(x.version.ToString()) : null;
                    string imageUrl = x.image_file_id != null ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true) : null;
                    ItemType type = (ItemType)(x.type != null ? CommonHelper.GetInt(x.type.ToString()) : 100);
                    return new EducationHistoryTileEntry(id, itemId, type, version, imageUrl, x.titleForLearner.ToString(), x.description);
                }).ToList();
            }
        }

        #endregion
    }

}
