using System;

namespace Veldabex.Core.Interfaces
{
    /// <summary>
    /// A signed-in user and the mandator it belongs to.
    /// </summary>
    public interface IAppUser
    {
        /// <summary>
        /// The user's id.
        /// </summary>
        int UserId { get; }

        /// <summary>
        /// The id of the user's mandator.
        /// </summary>
        Guid MandantId { get; }
    }
}
