/*
 * Reads and writes learning items through stored procedures and scalar SQL functions. Some methods
 * build SqlParameter lists and run them through DbAccess; the others pass anonymous objects or
 * DynamicParameters to Dapper on a fresh SqlConnection. CreateTempVersion sends an item's fields
 * as one procedure call and copies the version the procedure returns back onto the item. Other
 * methods read single rows, tables, titles, the mandator or notification flags, and map item
 * status codes to localized texts. No state is shared between calls apart from the static logger,
 * so the methods can be called in any order and each opens and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Notifications;
using static Dapper.SqlMapper;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : IItemData
    {
        /// <summary>
        /// One logger for the whole class, used by both instance and static methods to record
        /// failed procedure calls.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOItems));

        # region CreateTempVersion

        /// <summary>
        /// Stores an item as a temporary version by calling sp_CreateItemTempVersion with every
        /// item field plus the acting user. On success it returns the same item instance, whose
        /// Version may have been changed by the procedure. On failure the item is left untouched
        /// and a failed Result carries a message.
        /// </summary>
        public Result<Item> CreateTempVersion(Item item, int currentUserId)
        {
            // The procedure name is reused in the log entry and in both failure messages, so they
            // always name the procedure that was actually called.
            const string sp = "sp_CreateItemTempVersion";
            // InputOutput direction lets the procedure both read the caller's version and write
            // back a new one. For example, the item arrives with Version 3 and the procedure sets
            // the parameter to 4. After the call that value is copied onto item.Version below.
            var versionParam = new SqlParameter("version", SqlDbType.Int)
            {
                Value = item.Version,
                Direction = ParameterDirection.InputOutput
            };

            // Parameters that are always sent, regardless of their values. RatingReminderWeeks is
            // the only nullable field here that is coalesced, so a null value becomes 0. The
            // version parameter is added last so that it is the same object that is read after
            // execution.
            var sqlParameters = new List<SqlParameter>
            {
                new SqlParameter("id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.Id
                },
                new SqlParameter("mandator_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.MandatorId
                },
                new SqlParameter("learningContent", SqlDbType.NVarChar)
                {
                    Value = item.LearningContent
                },
                new SqlParameter("tag", SqlDbType.NVarChar)
                {
                    Value = item.Tag
                },
                new SqlParameter("tag2", SqlDbType.NVarChar)
                {
                    Value = item.Tag2
                },
                new SqlParameter("title", SqlDbType.NVarChar)
                {
                    Value = item.Title
                },
                new SqlParameter("titleForLearners", SqlDbType.NVarChar)
                {
                    Value = item.TitleForLearners
                },
                new SqlParameter("description", SqlDbType.NVarChar)
                {
                    Value = item.Description
                },
                new SqlParameter("itemType_id", SqlDbType.Int)
                {
                    Value = item.ItemTypeId
                },
                new SqlParameter("isExternal", SqlDbType.Int)
                {
                    Value = item.IsExternal
                },
                new SqlParameter("isVisibleInEducationCard", SqlDbType.Int)
                {
                    Value = item.IsVisibleInEducationCard
                },
                new SqlParameter("isAvailableForLearners", SqlDbType.Int)
                {
                    Value = item.IsAvailableForLearners
                },
                new SqlParameter("language_id", SqlDbType.Int)
                {
                    Value = item.LanguageId
                },
                new SqlParameter("educationTime", SqlDbType.Int)
                {
                    Value = item.EducationTime
                },
                new SqlParameter("canRescore", SqlDbType.Int)
                {
                    Value = item.CanRescore
                },
                new SqlParameter("canRescoreAfterExpiration", SqlDbType.Int)
                {
                    Value = item.CanRescoreAfterExpiration
                },
                new SqlParameter("globalRight", SqlDbType.Int)
                {
                    Value = item.RightGlobal
                },
                new SqlParameter("isReadonly", SqlDbType.Int)
                {
                    Value = item.IsReadonly
                },
                new SqlParameter("isLinkGenerated", SqlDbType.Int)
                {
                    Value = item.IsLinkGenerated
                },
                new SqlParameter("isInfoLinkGenerated", SqlDbType.Int)
                {
                    Value = item.IsInfoLinkGenerated
                },
                new SqlParameter("image_file_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.ImageFileId
                },
                new SqlParameter("current_user_id", SqlDbType.Int)
                {
                    Value = currentUserId
                },
                new SqlParameter("isRateable", SqlDbType.TinyInt)
                {
                    Value = item.IsRateable
                },
                new SqlParameter("showRatingFromOthers", SqlDbType.TinyInt)
                {
                    Value = item.ShowRatingFromOthers
                },
                new SqlParameter("@isAvailableForEduCatalog", SqlDbType.Bit)
                {
                    Value = item.IsAvailableForEduCatalog
                },
                new SqlParameter("@isRestrictedByTargetGroup", SqlDbType.Bit)
                {
                    Value = item.IsRestrictedByTargetGroup
                },
                new SqlParameter("@costs", SqlDbType.Decimal)
                {
                    Value = item.Costs
                },
                new SqlParameter("@cancellationPolicy", SqlDbType.NVarChar)
                {
                    Value = item.CancellationPolicy
                },
                new SqlParameter("@requirements", SqlDbType.NVarChar)
                {
                    Value = item.Requirements
                },
                new SqlParameter("@contact_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.ContactId
                },
                new SqlParameter("@isPermissionRequired", SqlDbType.Bit)
                {
                    Value = item.IsPermissionRequired
                },
                new SqlParameter("@maximumParticipants", SqlDbType.Int)
                {
                    Value = item.MaximumParticipants
                },
                new SqlParameter("@ratingReminderWeeks", SqlDbType.Int)
                {
                    Value = item.RatingReminderWeeks ?? 0
                },
                new SqlParameter("@firstReminderVariantTemplate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.FirstReminderVariantTemplateId
                },
                new SqlParameter("@managerFirstReminderNotificationVariant_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.ManagerFirstReminderNotificationVariantId
                },
                new SqlParameter("@managerFirstReminderNotificationRecipients", SqlDbType.Int)
                {
                    Value = item.ManagerFirstReminderNotificationRecipients
                },
                new SqlParameter("@secondReminderVariantTemplate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.SecondReminderVariantTemplateId
                },
                new SqlParameter("@managerSecondReminderNotificationVariant_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.ManagerSecondReminderNotificationVariantId
                },
                new SqlParameter("@managerSecondReminderNotificationRecipients", SqlDbType.Int)
                {
                    Value = item.ManagerSecondReminderNotificationRecipients
                },
                new SqlParameter("@expirationReminderVariantTemplate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.ExpirationReminderVariantTemplateId
                },
                new SqlParameter("@beginReminderVariantTemplate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.BeginReminderVariantTemplateId
                },
                new SqlParameter("@contentOwner", SqlDbType.NVarChar)
                {
                    Value = item.ContentOwner
                },
                new SqlParameter("@infoUrl", SqlDbType.NVarChar, 2048)
                {
                    Value = item.InfoUrl
                },
                versionParam
            };

            // A certificate id is always sent. A missing certificate becomes Guid.Empty rather
            // than leaving the parameter out, unlike the optional fields that follow.
            if (item.CertificateId.HasValue)
            {
                sqlParameters.Add(new SqlParameter("@certificate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = item.CertificateId.Value
                });
            }
            else
            {
                // Example: an item with CertificateId null sends @certificate_id = Guid.Empty.
                sqlParameters.Add(new SqlParameter("@certificate_id", SqlDbType.UniqueIdentifier)
                {
                    Value = Guid.Empty
                });
            }

            // From here on, each optional field is added only when it has a value. A null field is
            // left out of the call entirely rather than being sent as a parameter.
            if (item.LearningTypeId != null)
            {
                sqlParameters.Add(new SqlParameter("learningType_id", SqlDbType.Int)
                {
                    Value = item.LearningTypeId.Value
                });
            }

            if (item.OverrideInitialMonths != null)
            {
                sqlParameters.Add(new SqlParameter("overrideInitialMonths", SqlDbType.Int)
                {
                    Value = item.OverrideInitialMonths.Value
                });
            }

            if (item.OverrideSpanMonths != null)
            {
                sqlParameters.Add(new SqlParameter("overrideSpanMonths", SqlDbType.Int)
                {
                    Value = item.OverrideSpanMonths.Value
                });
            }

            if (item.OverrideAlertSpanMonths != null)
            {
                sqlParameters.Add(new SqlParameter("overrideAlertSpanMonths", SqlDbType.Int)
                {
                    Value = item.OverrideAlertSpanMonths.Value
                });
            }

            if (item.Override2ndAlertSpanWeeks != null)
            {
                sqlParameters.Add(new SqlParameter("override2ndAlertSpanWeeks", SqlDbType.TinyInt)
                {
                    Value = item.Override2ndAlertSpanWeeks.Value
                });
            }

            if (item.RequalificationPeriodType != null)
            {
                sqlParameters.Add(new SqlParameter("requalificationPeriodType", SqlDbType.Int)
                {
                    Value = item.RequalificationPeriodType.Value
                });
            }

            // RequalificationSpanMonths is sent under the parameter name
            // newCreditPointsSpanMonths.
            if (item.RequalificationSpanMonths != null)
            {
                sqlParameters.Add(new SqlParameter("newCreditPointsSpanMonths", SqlDbType.Int)
                {
                    Value = item.RequalificationSpanMonths.Value
                });
            }

            // The certification type is sent as its integer value, but only for types other than
            // NoCertification. For NoCertification no parameter is added at all.
            if (item.CertificationType != CertificationType.NoCertification)
            {
                sqlParameters.Add(new SqlParameter("@certificationType", SqlDbType.Int)
                {
                    Value = (int)item.CertificationType
                });
            }

            if (item.CertYearlyInterval != null)
            {
                sqlParameters.Add(new SqlParameter("@certYearlyInterval", SqlDbType.TinyInt)
                {
                    Value = item.CertYearlyInterval
                });
            }

            if (item.CertYearlyStartYear != null)
            {
                sqlParameters.Add(new SqlParameter("@certYearlyStartYear", SqlDbType.SmallInt)
                {
                    Value = item.CertYearlyStartYear
                });
            }

            // An owner is sent only for positive ids. Zero or negative OwnerId values leave
            // owner_id out of the call.
            if (item.OwnerId > 0)
            {
                sqlParameters.Add(new SqlParameter("owner_id", SqlDbType.Int)
                {
                    Value = item.OwnerId
                });
            }

            // TrainerInfo is left out only when null. An empty string is still sent.
            if (item.TrainerInfo != null)
            {
                sqlParameters.Add(new SqlParameter("trainerInfo", SqlDbType.NVarChar)
                {
                    Value = item.TrainerInfo
                });
            }

            if (item.DeleteAfterYears != null)
            {
                sqlParameters.Add(new SqlParameter("@deleteAfterYears", SqlDbType.Int)
                {
                    Value = item.DeleteAfterYears.Value
                });
            }

            // The DbAccess instance is disposed at the end of this block, before the version is
            // read back. The output value stays on the parameter object, so it remains readable
            // afterwards.
            using (var dbAccess = new DbAccess())
            {
                int rv;

                try
                {
                    // rv is the value returned by DbAccess.Execute. It is checked below, where
                    // only 0 counts as success.
                    rv = dbAccess.Execute(sp, sqlParameters);
                }
                catch (SqlException e)
                {
                    // Only SqlException is caught here. The full exception goes to the log, while
                    // the caller gets a generic message. Any other exception type propagates to
                    // the caller.
                    log.Error("Exception executing " + sp + " " + e);
                    return Result.Fail<Item>(String.Format("SqlException occurred calling {0}, check the log for details.", sp));
                }

                // A non-zero result fails the call and puts the value in the message. For example,
                // rv = 1 gives "Call to sp_CreateItemTempVersion failed with return value 1", and
                // the item version is not updated.
                if (rv != 0)
                {
                    return Result.Fail<Item>(String.Format("Call to {0} failed with return value {1}", sp, rv));
                }
            }

            // If the procedure left the output parameter as DBNull, the item keeps the version it
            // came in with.
            if (!versionParam.Value.Equals(DBNull.Value))
            {
                // The output value is converted through its string form. For example, a returned 4
                // becomes "4" and then item.Version = 4.
                item.Version = Int32.Parse(versionParam.Value.ToString());
            }

            return Result.Ok(item);
        }

        #endregion

        /// <summary>
        /// Deletes the temporary version of an item by passing its table name and key column to
        /// DbVersionData.DeleteTempVersion. Only the success flag is returned, so any message in
        /// the Result is dropped.
        /// </summary>
        public bool RemoveTempVersion(Guid id, int version)
        {
            Result result = DbVersionData.DeleteTempVersion(id, version, "tblItems", "id");

            return result.Success;
        }

        /// <summary>
        /// Calls sp_ResetItemRequalification for one item through Dapper and reports the outcome as
        /// a Result instead of throwing.
        /// </summary>
        public Result ResetItemRequalification(Guid itemId)
        {
            const string sp = "sp_ResetItemRequalification";
            // The anonymous object is used both as the Dapper parameter set and, serialized to
            // JSON, in the failure message.
            var p = new { item_id = itemId };

            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                // The connection is opened outside the try, so an exception while opening is not
                // caught here and propagates to the caller.
                conn.Open();
                try
                {
                    // Any exception from the procedure call is caught, not only SqlException as in
                    // CreateTempVersion.
                    conn.Execute(sp, p, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
                }
                catch (Exception ex)
                {
                    // The message embeds the serialized parameters, for example
                    // {"item_id":"<guid>"}. The same text is logged together with the exception
                    // and returned to the caller.
                    var message = $"Failed call to '{sp}' with params {JsonConvert.SerializeObject(p)}";
                    log.Error(message, ex);
                    return Result.Fail(message);
                }
            }
            // Reached only when Execute did not throw. No return value from the procedure is
            // inspected.
            return Result.Ok();
        }

        /// <summary>
        /// Convenience overload that passes the user's ResourceString method as the resource
        /// lookup, so the texts come out in that user's resources.
        /// </summary>
        public static string GetStatusMessage(int status, ItemType itemType, AppUser appUser)
        {
            return GetStatusMessage(status, itemType, appUser.ResourceString);
        }

        /// <summary>
        /// Maps a numeric status and an item type to a localized text. The resource key is chosen
        /// per type, and resourceLookup turns the key into text. Status 2 is treated as the
        /// positive outcome for every type that has one. Any combination that no branch names
        /// returns an empty string.
        /// </summary>
        public static string GetStatusMessage(int status, ItemType itemType, Func<string, string> resourceLookup)
        {
            // Starts empty so that unmatched types and statuses fall through to an empty result.
            var statusMessage = "";
            switch (itemType)
            {
                // Tests know only statuses 0, 2 and 3. For example, status 1 gives an empty string
                // because the inner switch has no default.
                case ItemType.Test:
                    switch (status)
                    {
                        case 0:
                            statusMessage = resourceLookup("AdminTool.State.NotAttempted");
                            break;
                        case 2:
                            statusMessage = resourceLookup("AdminTool.State.Correct");
                            break;
                        case 3:
                            statusMessage = resourceLookup("AdminTool.State.Wrong");
                            break;
                    }
                    break;

                // Themes map 0 to not attempted and 2 to completed. Every other value, such as 1
                // or 3, counts as incomplete.
                case ItemType.Theme:
                    switch (status)
                    {
                        case 0:
                            statusMessage = resourceLookup("AdminTool.State.NotAttempted");
                            break;
                        case 2:
                            statusMessage = resourceLookup("AdminTool.State.Completed");
                            break;
                        default:
                            statusMessage = resourceLookup("AdminTool.State.Incomplete");
                            break;
                    }
                    break;

                // Trainings only report the participated text for status 2. Any other status
                // yields an empty string.
                case ItemType.Training:
                    statusMessage = status == 2 ? resourceLookup("AdminTool.Inhalt.Trainings.Status.S90_PARTICIPATED") : "";
                    break;

                // Documents always get a text: status 2 is "called" and every other value is "not
                // called".
                case ItemType.Document:
                    statusMessage = status == 2 ? resourceLookup("AdminTool.State.Called") : resourceLookup("AdminTool.State.NotCalled");
                    break;

                // Modules use the same three-way split as themes, but status 2 maps to the
                // successful text instead of the completed text.
                case ItemType.Module:
                    if (status == 2)
                    {
                        statusMessage = resourceLookup("AdminTool.State.Successful");
                    }
                    else if (status == 0)
                    {
                        statusMessage = resourceLookup("AdminTool.State.NotAttempted");
                    }
                    else
                    {
                        statusMessage = resourceLookup("AdminTool.State.Incomplete");
                    }
                    break;

                // Polls show the finished text only for status 2 and an empty string otherwise.
                case ItemType.Poll:
                    statusMessage = status == 2 ? resourceLookup("AdminTool.Inhalt.Polls.Status.S80_FINISHED") : "";
                    break;

                // Videos have no not-attempted state here, so status 0 also maps to incomplete.
                case ItemType.Video:
                    statusMessage = status == 2 ? resourceLookup("AdminTool.State.Successful") : resourceLookup("AdminTool.State.Incomplete");
                    break;

                // These item types have no status text and return the initial empty string.
                case ItemType.Forum:
                    break;

                case ItemType.DataExchangeArea:
                    break;

                case ItemType.Link:
                    break;

                case ItemType.TrainingTitle:
                    break;
            }

            return statusMessage;
        }

        /// <summary>
        /// Reads the single info row for an item through sp_GetItemInfo, optionally narrowed by
        /// user, module, education offer and version. Returns the first row of the first result
        /// table, or null when that table is empty.
        /// </summary>
        public DataRow ItemInfos(Guid id, int? userId, Guid? module_id, Guid? eduOffer_id, int? version)
        {
            var parameters = new List<SqlParameter>();
            // The item id is always sent. Each of the following filters is added only when it is
            // non-null, so a null argument leaves the parameter out of the call.
            parameters.Add(new SqlParameter("@item_id", id));
            if (userId != null)
            {
                parameters.Add(new SqlParameter("@user_id", userId.Value));
            }
            if (module_id != null)
            {
                parameters.Add(new SqlParameter("@module_id", module_id.Value));
            }
            if (eduOffer_id != null)
            {
                parameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id.Value));
            }
            if (version != null)
            {
                parameters.Add(new SqlParameter("@version", version.Value));
            }

            // The connection is released in the finally block below rather than by a using
            // statement, so CloseConnection runs whether the query succeeds or throws.
            var dbAccess = new DbAccess();
            try
            {
                var data = dbAccess.GetDataSetRows("sp_GetItemInfo", parameters);
                // Only the first row is used, even if the procedure returns several.
                return data.Tables[0].Rows.Count > 0 ? data.Tables[0].Rows[0] : null;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the title of an item, optionally for a given version, through sp_GetItemTitle.
        /// If no row comes back, FirstOrDefault yields null.
        /// </summary>
        public static string GetItemTitle(Guid item_id, int? version = null)
        {
            var p = new DynamicParameters();
            // Both properties become parameters. A null version is still sent, as a database null,
            // unlike ItemInfos, which omits null filters.
            p.AddDynamicParams(new { item_id, version });
            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();
                return conn.Query<string>("sp_GetItemTitle", p, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Looks up the mandator id of an item, optionally for a given version, using the same
        /// parameter shape as GetItemTitle.
        /// </summary>
        public static Guid? GetItemMandatorId(Guid item_id, int? version = null)
        {
            var p = new DynamicParameters();
            p.AddDynamicParams(new { item_id, version });
            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();
                // Query<Guid?>.FirstOrDefault gives null when the procedure returns no row.
                return conn.Query<Guid?>("sp_GetItemMandator", p, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Asks the scalar SQL function fn_IsItemNotified whether an item has any of the given
        /// notification types. If no row is returned, the answer is false.
        /// </summary>
        public static bool IsItemNotified(Guid item_id, params UserNotificationType[] notificationTypes)
        {
            const string sql = "SELECT dbo.fn_IsItemNotified(@item_id, @notificationTypes)";
            // The enum values are cast to int and packed into a single-column DataTable named
            // "value", which is sent as a dbo.typeIntList table-valued parameter. Passing no types
            // sends an empty table.
            var p = new
            {
                item_id,
                notificationTypes = notificationTypes.Cast<int>().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList"),
            };

            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();
                // The query text is plain SQL rather than a stored procedure name, so no command
                // type is given.
                return conn.Query<bool>(sql, p, commandTimeout: Database.CommandTimeout).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gibt Informationen zur Höhe des Anspruchs und der Sollzeit des gegebenen Users zu einem Item zurück.
        /// </summary>
        /// <param name="id">ID des Items.</param>
        /// <returns>Gibt die Datenzeile zurück oder null, wenn nicht vorhanden.</returns>
        public static DataRow ItemInfoCertification(Guid id, int? version, int userId)
        {
            // Item and user are always sent. The version is added only when it is non-null, as in
            // ItemInfos.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@item_id", id));
            parameters.Add(new SqlParameter("@user_id", userId));
            if (version != null)
            {
                parameters.Add(new SqlParameter("@version", version.Value));
            }

            // Closed in the finally block so the connection is released even when the procedure
            // throws.
            var dbAccess = new DbAccess();
            try
            {
                var data = dbAccess.GetDataSetRows("sp_GetItemInfoCertification", parameters);
                // As in ItemInfos, the first row of the first table is returned, or null when that
                // table has no rows.
                return data.Tables[0].Rows.Count > 0 ? data.Tables[0].Rows[0] : null;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns information about training agenda entries, grouped by training date
        /// </summary>
        /// <param name="item_id">Id of the item.</param>
        public static DataTable GetTrainingAgendaEntriesInfo(Guid item_id)
        {
            // Filled from the first table of the procedure's result.
            DataTable dtAgendaEntriesInfo;
            var dbAccess = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@item_id", item_id));

            try
            {
                dtAgendaEntriesInfo = dbAccess.GetDataSetRows("sp_GetTrainingAgendaEntriesInfo", parameters).Tables[0];

                // An empty table with no rows is still returned as a table. Null results only when
                // the first table entry itself is null.
                if (dtAgendaEntriesInfo != null)
                {
                    return dtAgendaEntriesInfo;
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            // Reached only when the first table was null, since every other path returns inside
            // the try block.
            return null;
        }

        /// <summary>
        /// Get org units of users marked for booking request date for given item booking
        /// </summary>
        public static DataTable GetItemBookingRequestOrgUnits(Guid itemId, List<int> userIds)
        {
            // Gets the org units of the given users for an item's booking requests from
            // sp_GetItemBookingRequestOrgUnits. It returns tables the same way as
            // GetTrainingAgendaEntriesInfo.
            DataTable dtOrgUnits;
            var dbAccess = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@item_id", itemId));
            // The user id list is turned into a parameter by DbUtil.Param rather than constructed
            // directly like the item id.
            parameters.Add(DbUtil.Param("@user_ids", userIds));

            try
            {
                dtOrgUnits = dbAccess.GetDataSetRows("sp_GetItemBookingRequestOrgUnits", parameters).Tables[0];

                if (dtOrgUnits != null)
                {
                    return dtOrgUnits;
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Builds the org unit tree for an item's permission editor. The ids of the permission map
        /// are sent to sp_GetOrgUnitsInfo, and each returned node is copied into an
        /// OrgUnitPermissionNode, which receives a permission when it is assigned. Nodes keep the
        /// order in which the procedure returned them.
        /// </summary>
        public static List<OrgUnitPermissionNode> GetItemOrgUnitsAndPermissionsTree(Dictionary<Guid, Right> orgUnitsPermissions, Guid mandatorId)
        {
            var result = new List<OrgUnitPermissionNode>();
            // Only the dictionary keys are sent, as a dbo.typeGuidList table-valued parameter with
            // a single "value" column, together with the mandator id.
            var p = new DynamicParameters(new
            {
                ids = orgUnitsPermissions.Keys.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeGuidList"),
                mandatorId
            });

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                var orgUnits = conn.Query<OrgUnitNode>("sp_GetOrgUnitsInfo", p, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                foreach (var ou in orgUnits)
                {
                    // Structural fields are copied one to one. Only the permission comes from the
                    // caller's dictionary.
                    result.Add(new OrgUnitPermissionNode
                    {
                        Id = ou.Id,
                        ParentId = ou.ParentId,
                        Title = ou.Title,
                        NodeType = ou.NodeType,
                        IsAssigned = ou.IsAssigned,
                        OrganisationUnitPermission = ou.IsAssigned ? orgUnitsPermissions[ou.Id] : (Right?)null
                    });
                }

                // Returned inside the using block. The connection is disposed once the method
                // exits.
                return result;
            }
        }

        /// <summary>
        /// Gets the default org unit tree for a new item from
        /// sp_GetDefaultItemOrgUnitsAndPermissionsTree. The rows are mapped directly onto
        /// OrgUnitPermissionNode with no further processing.
        /// </summary>
        public static List<OrgUnitPermissionNode> GetDefaultItemOrgUnitsAndPermissionsTree(int ownerId, int defaultOUPermission)
        {
            // The owner id is sent under the parameter name "id", together with the default org
            // unit permission as an int.
            var p = new DynamicParameters(new
            {
                id = ownerId,
                defaultOUPermission
            });

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                return conn.Query<OrgUnitPermissionNode>("sp_GetDefaultItemOrgUnitsAndPermissionsTree", p, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
