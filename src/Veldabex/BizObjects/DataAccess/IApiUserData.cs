using System;
using System.Net;
using Veldabex.Core;
using Veldabex.Core.API;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// User data access for the API, as BOUser provides it.
    /// </summary>
    public interface IApiUserData
    {
        Result<ApiUser> Get(int userId, Guid queryingMandatorId);

        Result<HttpStatusCode> Put(ApiUser user, int executingUserId);

        Result<Tuple<HttpStatusCode, int>> Post(ApiUser user, int executingUserId);
    }
}
