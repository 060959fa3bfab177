/*
 * Static helpers on the BOItems partial class that run stored procedures for item lookups,
 * per-user item locks, access checks and the reasons an item is blocked for a learner. A query
 * opens a fresh connection inside the method that runs it, either through Dapper on
 * Database.CreateConnection or through the DbAccess wrapper, and releases it before returning. The
 * methods share no state apart from the class's log. GetBlockedItemReasons builds on
 * GetBlockingReasons: it turns the flags of that single result row into BlockedIcon entries, with
 * tooltips from a caller-supplied resource lookup and, for some reasons, a link to a tab of the
 * item's info page. The lock and unlock methods send the item ids as a dbo.typeGuidList
 * table-valued parameter and read back an @succeeded output flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.UI.ViewModel.Tabs;
using Veldabex.Web.ViewModel;
using Veldabex.Web.ViewModel.DTO;

using WELRODOR.Navigation;
using WELRODOR.Utils;
using Dapper;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking;

namespace Veldabex.BizObjects
{
  public sealed partial class BOItems : IItemData
  {
    /// <summary>
    /// Maps each row of sp_FiltersUserTopicAreas to id and titleForLearner. The id goes through
    /// ToString and the Guid constructor, so it converts whether the dynamic column arrives as a
    /// Guid or as a string. ToDictionary throws on duplicate ids.
    /// </summary>
    public static Dictionary<Guid, string> AssignedTopicAreaFilter(int userId,  int languageId, int fallbackLanguageId)
    {
      using (var db = Database.CreateConnection())
      {
        db.Open();
        // The positional arguments are no transaction and buffered true, so all rows are read
        // before the connection is disposed.
        return db.Query("sp_FiltersUserTopicAreas", new
        {
          user_id = userId,
          language_id = languageId,
          fallback_language_id = fallbackLanguageId
        }, null, true, Database.CommandTimeout, CommandType.StoredProcedure)
            .ToDictionary(row => new Guid(row.id.ToString()), row => (string) row.titleForLearner);
      }
    }

    /// <summary>
    ///     Get mail recipient data of an item
    /// </summary>
    public static Result<MailRecipient> GetItemMailRecipientData(IItemBookingContext bookingContext)
    {
        string spName = "sp_GetItemMailRecipientData";

        using (var connection = Database.CreateConnection())
        {
            connection.Open();

            try
            {
                // The table-valued parameter carries exactly one row, the booking context's
                // UserId, in a column named value of dbo.typeIntList.
                var bookedUsersIdTable = new List<int> { bookingContext.UserId }.ConvertToDataTable("value");
                // QueryFirstOrDefault yields null when no row comes back, and that null is still
                // wrapped in Result.Ok, so callers must check Value as well as success. Only
                // SqlException is turned into a failed Result; any other exception propagates.
                return Result.Ok(connection.QueryFirstOrDefault<MailRecipient>(spName, new
                {
                    bookedUsersIdTable = bookedUsersIdTable.AsTableValuedParameter("dbo.typeIntList"),

                }, null, Database.CommandTimeout, CommandType.StoredProcedure));
            }
            catch (SqlException ex)
            {
                var msg = String.Format("SQL Exception occurred when executing '{0}'", spName);
                log.Error(msg, ex);
                return Result.Fail<MailRecipient>(msg);
            }
        }
    }

    //-----------------------------------------------------------------------------------------------------------------------

    public static DataRow GetEduCatalogItemInfo(Guid item_id, int? version, int? user_id)
    {
      DbAccess dbAccess = new DbAccess();
      List<SqlParameter> parms = new List<SqlParameter>
      {
        new SqlParameter("@item_id", item_id)
      };
      // Version and user id are sent only when present, so the procedure's own defaults apply when
      // they are absent.
      if (version.HasValue) parms.Add(new SqlParameter("@version", version));
      if (user_id.HasValue) parms.Add(new SqlParameter("@user_id", user_id));
      try
      {
        DataTable table = dbAccess.GetDataSetRows("sp_GetEduCatalogItemInfo", parms).Tables[0];
        // A row is returned only for exactly one row. Zero rows or several rows both fall through
        // to null. The finally block closes the connection, but exceptions still propagate.
        if (table != null && table.Rows.Count == 1)
          return table.Rows[0];
      }
      finally
      {
        dbAccess.CloseConnection();
      }
      return null;
    }

    //-----------------------------------------------------------------------------------------------------------------------

    public static string GetTagTemplateForItems(AppUser currentUser, ItemType itemType, string titleTag)
    {
      // The resource key is built from the enum name, for example
      // "AdminTool.MailTemplates.Lists.ItemType.Module" for ItemType.Module. It is looked up even
      // when the method then returns null because the pattern is empty.
      string localizedItemType = currentUser.Mandator.ResourceString("AdminTool.MailTemplates.Lists.ItemType." + itemType);
      if (String.IsNullOrEmpty(currentUser.Mandator.ItemAutoTagPattern))
      {
        return null;
      }
      // The title placeholder keeps at most 24 characters: a 30-character title becomes its first
      // 24, and a 24-character title is kept whole. A null titleTag throws at Length. The year
      // comes from the server's local clock, and {nnnn} becomes a literal percent sign.
      return currentUser.Mandator.ItemAutoTagPattern
          .Replace("{currentYear}", DateTime.Now.Year.ToString())
          .Replace("{itemType}", localizedItemType)
          .Replace("{itemTitleMax24}", titleTag.Length < 25 ? titleTag : titleTag.Substring(0, 24))
          .Replace("{nnnn}", "%");
    }

    /// <summary>
    /// Gets all the UserIds that are eligible for a Training, considering all permissions
    /// involved.
    /// </summary>
    /// <param name="trainingId">The Training to get attendants for.</param>
    public static List<int> GetAllUsersIdsAvailableForTraining(Guid trainingId)
    {
      using (var connection = Database.CreateConnection())
      {
        connection.Open();

        string spName = "sp_GetAllUsersIdsAvailableForTraining";

        // Buffered, so the id list is complete before the connection closes. The procedure
        // receives the parameter as item_id.
        return connection.Query<int>(
            sql: spName,
            param: new { item_id = trainingId },
            transaction: null,
            buffered: true,
            commandTimeout: Database.CommandTimeout,
            commandType: CommandType.StoredProcedure).ToList();
      }
    }



    /// <summary>
    /// Gets all the UserIds that are eligible for a Item, considering all permissions
    /// involved.
    /// </summary>
    /// <param name="itemId">The Item to get users for.</param>
    public static List<int> GetAllUsersIdsAvailableForItem(Guid itemId)
    {
      using (var connection = Database.CreateConnection())
      {
        connection.Open();

        string spName = "sp_GetAllUsersIdsAvailableForItem";

        // Same pattern as the training lookup, but the anonymous property sends the parameter as
        // itemId rather than item_id.
        return connection.Query<int>(
            sql: spName,
            param: new { itemId },
            transaction: null,
            buffered: true,
            commandTimeout: Database.CommandTimeout,
            commandType: CommandType.StoredProcedure).ToList();
      }
    }

    /// <summary>
    /// Convenience overload with a fixed lock timeout of 1000 milliseconds.
    /// </summary>
    public static bool LockUserItem(int userId, params Guid[] itemIds)
    {
      return LockUserItem(userId, 1000, itemIds);
    }

    public static bool LockUserItem(int userId, int lockTimeoutMilliseconds, params Guid[] itemIds)
    {
      try
      {

        // Item ids become a one-column table named value of dbo.typeGuidList. The timeout is
        // passed under its own variable name.
        var parameters = new DynamicParameters(new
        {
          user_id = userId,
          tableDataSource = itemIds.ToList().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeGuidList"),
          lockTimeoutMilliseconds

        });

        // Dapper fills an output parameter only after the command runs, so the Get below must
        // follow Execute.
        parameters.Add("@succeeded", direction: ParameterDirection.Output, dbType: DbType.Boolean);

        using (var connection = Database.CreateConnection())
        {
          connection.Open();
          connection.Execute(
              sql: "sp_LockUserItemCreate",
              param: parameters,
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure);

          return parameters.Get<bool>("@succeeded");
        }
      }
      catch (Exception ex)
      {
        // Any exception, including a failed connection, is logged and reported as false. A false
        // result therefore means either that the lock was not obtained or that an error occurred.
        log.Error(ex);
      }
      return false;
    }

    /// <summary>
    /// Mirrors LockUserItem without a timeout and calls sp_LockUserItemDelete. It likewise reports
    /// errors as false.
    /// </summary>
    public static bool UnlockUserItem(int userId, params Guid[] itemIds)
    {
      try
      {
        var parameters = new DynamicParameters(new
        {
          user_id = userId,
          tableDataSource = itemIds.ToList().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeGuidList"),
        });

        parameters.Add("@succeeded", direction: ParameterDirection.Output, dbType: DbType.Boolean);

        using (var connection = Database.CreateConnection())
        {
          connection.Open();
          connection.Execute(
              sql: "sp_LockUserItemDelete",
              param: parameters,
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure);
          return parameters.Get<bool>("@succeeded");
        }
      }
      catch (Exception ex)
      {
        log.Error(ex);
      }
      return false;
    }

    public static bool IsItemBlocked(Guid itemId, ItemType itemType, int userId, Guid? moduleId = null,Guid? eduOfferId = null)
    {
      var parameters = new DynamicParameters(new
      {
        user_id = userId,
        item_id = itemId,
        item_type_id = (int)itemType,
        module_ID = moduleId,
        offer_item_id = eduOfferId
      });
      // Reads the procedure's RETURN value rather than a result set.
      parameters.Add("@return", direction: ParameterDirection.ReturnValue, dbType: DbType.Int32);
      using (var connection = Database.CreateConnection())
      {
        connection.Open();
        connection.Execute(
            sql: "sp_IsItemBlocked",
            param: parameters,
            commandTimeout: Database.CommandTimeout,
            commandType: CommandType.StoredProcedure);

        var returnValue = parameters.Get<int?>("@return");
        // Any nonzero value counts as blocked. Because the value is read as int?, a null return
        // also compares unequal to 0 and counts as blocked.
        return returnValue != 0;
      }
    }

    public static bool IsWbtOrDocumentConnectedAndNotBlockedForUser(int userId, Guid itemId)
    {
      var sqlParamList = new List<SqlParameter>(1)
            {
              new SqlParameter("@UserId", userId),
              new SqlParameter("@ItemId", itemId),
            };

      DbAccess dbAcc = new DbAccess();
      try
      {
        // True only when DbAccess.Execute returns exactly 1. The connection is closed in finally
        // whatever the outcome.
        return dbAcc.Execute("sp_IsItemConnectedAndNotBlockedForUser", sqlParamList) == 1;
      }
      finally
      {
        dbAcc.CloseConnection();
      }
    }

    public static Result<BlockingReasons> GetBlockingReasons(int userId, Guid itemId, Guid? moduleId = null, Guid? eduOfferId = null)
    {

      try
      {
        using (var db = Database.CreateConnection())
        {
          db.Open();
          // Single throws when the procedure returns no row or several rows. The catch below turns
          // that, like any other exception, into a failed Result carrying the exception message,
          // so a successful Result always holds exactly one row.
          return Result.Ok<BlockingReasons>(db.Query<BlockingReasons>("sp_GetBlockedItemReasons", new
          {
            user_id = userId,
            item_id = itemId,
            module_ID = moduleId,
            offer_item_id = eduOfferId
          }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).Single());
        }
      }
      catch (Exception e)
      {
        log.Error("Unhandled exception querying sp_GetBlockedItemReasons: ", e);
        return Result.Fail<BlockingReasons>(e.Message);
      }

    }

    public static List<BlockedIcon> GetBlockedItemReasons(Guid itemId, Guid? moduleId, IAppUser user, string urlRoot, Uri requestUrl, Func<string, string> resourceString, Guid? eduOfferId = null)
    {
      // A failure yields null after logging. A successful lookup with nothing blocking yields an
      // empty list, so callers must tell the two apart.
      var result = GetBlockingReasons(user.UserId, itemId, moduleId,eduOfferId);
      if (result.Failure)
      {
        log.Error($"Failed to retrieve blocking reasons: '{result.Error}'");
        return null;
      }

      List<BlockedIcon> blockedIcons = new List<BlockedIcon>();
      var blockingReasons = result.Value;

      // The item link is built once. It is used only as the base for the precondition and
      // learning-recommendation URLs, and only when a module id is given. The item type from the
      // reasons row is cast directly to LinkedObjectType.
      string linkToItem = LinkerFactory
                .CreateGenerator(new LinkSpecification(ItemLinkType.Info, ItemLinkType.Direct)
                {
                  LinkedObjectId = itemId,
                  LinkedObjectType = (LinkedObjectType)blockingReasons.ItemType,

                }, BOMandator.GetMandator(user.MandantId),
                    user,
                    requestUrl,
                    urlRoot)
                .GenerateLink();

      // Set by the module-level reasons: a requalification or recertification override, a module
      // precondition and a module time restriction. Once it is true, every item-level reason
      // below is skipped, so the learner sees only the module-level cause.
      bool isBlockedByModule = false;

      // The value 1 means requalification, 2 means recertification and 3 means both, which
      // produces one combined icon rather than two. Any other value adds nothing and leaves
      // isBlockedByModule false.
      switch (blockingReasons.isBlockedByModuleReadyForVoluntaryOverride)
      {
        case 1:                  // By ReadyForRequalification
          isBlockedByModule = true;

          blockedIcons.Add(new BlockedIcon
          {
            ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.Requalification.Tooltip"),
            CssClass = "LD_Sprite_IconLock Conditions Precondition"
          });

          break;

        case 2:                 // By ReadyForRecertification
          isBlockedByModule = true;

          blockedIcons.Add(new BlockedIcon
          {
            ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.Recertification.Tooltip"),
            CssClass = "LD_Sprite_IconLock Conditions Precondition"
          });
            
          break;

        case 3:                 // By ReadyForRequalification and ReadyForRecertification
          isBlockedByModule = true;

          blockedIcons.Add(new BlockedIcon
          {
            ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.RequalificationAndRecertification.Tooltip"),
            CssClass = "LD_Sprite_IconLock Conditions Precondition"
          });

          break;
      }

      // A null flag is treated as not blocked. The tooltip key depends on whether the item itself
      // is a module.
      if (blockingReasons.isModuleBlockedByPrecondition != null && blockingReasons.isModuleBlockedByPrecondition == 1)
      {
        isBlockedByModule = true;
        blockedIcons.Add(new BlockedIcon
        {
          ToolTip = resourceString(blockingReasons.ItemType == ItemType.Module ? "LearnerDesktop.Content.BlockedModule.Precondition" : "LearnerDesktop.Content.BlockedItem.ModulePrecondition"),
          CssClass = "LD_Sprite_IconLock Conditions Precondition"
        });
      }
            

      // With a module id the BlockedItem key is used; without one the Search variant is used. The
      // same rule applies to the item-level tooltips below.
      if (blockingReasons.isBlockedByModuleTimeRestriction)
      {
        isBlockedByModule = true;
        blockedIcons.Add(new BlockedIcon
        {
          ToolTip = resourceString(moduleId.HasValue
                                     ? "LearnerDesktop.Content.BlockedItem.TimeRestriction"
                                     : "LearnerDesktop.Content.Search.BlockedItem.TimeRestriction"),
          CssClass = "LD_Sprite_IconLock Conditions TimeRestriction"
        });
      }

      // Item-level reasons are evaluated only when no module-level reason was found. Several of
      // them can stack, in the order precondition, time restriction, learning path, then max
      // executions.
      if (!isBlockedByModule)
      {
        if (blockingReasons.isBlockedByItemPrecondition)
        {
          // With a module id, the link gets the module query parameter and then the prerequisites
          // tab name. Without one, NavigationUrl is an empty string, so no link is offered.
          blockedIcons.Add(new BlockedIcon
          {
            ToolTip = resourceString(moduleId.HasValue
                                      ? "LearnerDesktop.Content.BlockedItem.Precondition"
                                      : "LearnerDesktop.Content.Search.BlockedItem.Precondition"),
            CssClass = "LD_Sprite_IconLock Conditions Precondition",
            NavigationUrl = moduleId.HasValue
                            ? LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(linkToItem, UrlParams.Module, moduleId.Value, true), "tabname", ItemInfoTab.TabNames.PrerequisitesTab, true)
                            : String.Empty,
          });
        }

        if (blockingReasons.isBlockedByItemTimeRestriction)
        {
          blockedIcons.Add(new BlockedIcon
          {
            ToolTip = resourceString(moduleId.HasValue
                                      ? "LearnerDesktop.Content.BlockedItem.TimeRestriction"
                                      : "LearnerDesktop.Content.Search.BlockedItem.TimeRestriction"),
            CssClass = "LD_Sprite_IconLock Conditions TimeRestriction"
          });
        }

        // The nullable flag adds an icon only when it is true; null and false add nothing. The
        // link is built like the precondition link but targets the learning-recommendations tab.
        if (blockingReasons.isLearningPaths != null)
          {
            if (blockingReasons.isLearningPaths == true)
            {

              blockedIcons.Add(new BlockedIcon
              {
                ToolTip = resourceString(moduleId.HasValue
                                           ? "LearnerDesktop.Content.BlockedItem.LearningRecommendation"
                                           : "LearnerDesktop.Content.Search.BlockedItem.LearningRecommendation"),
                CssClass = "LD_Sprite_IconLock Conditions LearningRecommendation ",
              NavigationUrl = moduleId.HasValue
                                ? LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(linkToItem, UrlParams.Module, moduleId.Value, true), "tabname", ItemInfoTab.TabNames.TestLearningRecommendations, true)
                                : String.Empty,
            });
          }
        }

        // This reason never carries a link, and its tooltip key does not vary with the module id.
        if (blockingReasons.isMaxExecutionsExceeded !=  null)
        {
          if (blockingReasons.isMaxExecutionsExceeded == true)
          {
            blockedIcons.Add(new BlockedIcon
            {
              ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.MaxTestExecutionsReached"),
              CssClass = "LD_Sprite_IconLock Conditions MaxExecutions"
            });
            
          }
        }
      }


      return blockedIcons;
    }



    public static bool CanUserAccessItem(Guid mandatorId, int userId, Guid itemId, ItemType itemType, bool multiMandatorMode, ViewModelType viewModelType)
    {
      // Stays false when the reader returns no row. Only the first row's isAuthorized column is
      // read, with false passed as the fallback to CommonHelper.GetBool.
      bool result = false;
      var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) {Value = itemId},
                new SqlParameter("@itemType_id", SqlDbType.Int) {Value = (int) itemType},
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) {Value = mandatorId},
                new SqlParameter("@user_id", SqlDbType.Int) {Value = userId},
                new SqlParameter("@multiMandator", SqlDbType.Bit) {Value = multiMandatorMode},
                new SqlParameter("@viewModelType", SqlDbType.Int) { Value = (int)viewModelType }
            };
      using (var dbAccess = new DbAccess())
      {
        using (var dbDataReader = dbAccess.GetDataRows("sp_UserAuthorizedForItem", sqlParams))
        {
          if (dbDataReader.Read())
          {
            result = CommonHelper.GetBool(dbDataReader["isAuthorized"], false);
          }
        }
      }
      return result;
    }

    public static string GetItemLearningObjectives(Guid item_id, int? version = null)
    {
      var parameters = new DynamicParameters();

      parameters.AddDynamicParams(new
      {
        item_id,
        version
      });

      // Opens a SqlConnection directly from Database.SqlConnString instead of
      // Database.CreateConnection. A null version is sent as a database null.
      using (var db = new SqlConnection(Database.SqlConnString))
      {
        db.Open();
        // Returns the first column of the first row, or null when the procedure returns no rows.
        return db.Query<string>("sp_GetItemLearningObjectives", param: parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).FirstOrDefault();
      }
    }


    /// <summary>
    /// Gets a list of the Itemtitles for a list of Orgunits and TG(s)
    /// </summary>
    /// <param name="orgUnitIds">The Id of the Orgunit (MandatorId) or null if available for all Orgunits</param>
    /// <param name="targetGroupIds">The TargetGroupIDs</param>
    public static Dictionary<Guid, string> GetItemsForTgs(List<Guid> orgUnitIds, bool isOuAvailable, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent, ItemType itemType)
    {
      DbAccess dbAccess = new DbAccess();

      List<SqlParameter> sqlParams = new List<SqlParameter>();

      // ItemType.All sends no @itemType at all, leaving the procedure's default in effect.
      if (itemType != ItemType.All)
      {
        sqlParams.Add(new SqlParameter("@itemType", itemType));
      }

      if (targetGroupIds != null)
      {
        // RemoveAll changes the caller's own list: zero and negative target group ids are removed
        // from it, not from a copy.
        targetGroupIds.RemoveAll(i => i <= 0);
      }

      sqlParams.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
      sqlParams.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
      sqlParams.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
      sqlParams.Add(new SqlParameter("@isOUAvailable", SqlDbType.Bit) { Value = isOuAvailable });
      try
      {
        using (DbAccess execDb = new DbAccess())
        {
          // The query runs on the second DbAccess created here; the outer instance is only closed
          // in finally.
          DataSet dataSet = execDb.GetDataSetRows("sp_GetItemsForTgs", sqlParams);
          if (dataSet != null && dataSet.Tables.Count > 0)
          {
            // Returns null when the data set has no table. ToDictionary throws if two rows resolve
            // to the same id.
            return dataSet.Tables[0].AsEnumerable().ToDictionary(row => DbUtil.GetColumnValue(row, "id", new Guid()), row => DbUtil.GetColumnValue<string>(row, "title"));
          }
        }
      }
      finally
      {
        dbAccess.CloseConnection();
      }
      return null;

    }

    public static Dictionary<Guid, string> GetTrainingTitlesWithFeedback(Guid mandatorId)
    {
      DbAccess dbAccess = new DbAccess();

      List<SqlParameter> sqlParams = new List<SqlParameter> { new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId } };

      try
      {
        using (DbAccess execDb = new DbAccess())
        {
          // Same pattern as GetItemsForTgs for a single mandator. It returns null when no table
          // comes back and throws on duplicate ids.
          DataSet dataSet = execDb.GetDataSetRows("sp_GetTrainingTitlesWithFeedback", sqlParams);
          if (dataSet != null && dataSet.Tables.Count > 0) return dataSet.Tables[0].AsEnumerable().ToDictionary(row => DbUtil.GetColumnValue(row, "id", new Guid()), row => DbUtil.GetColumnValue<string>(row, "title"));
        }
      }
      finally
      {
        dbAccess.CloseConnection();
      }
      return null;
    }
  }
}
