namespace Veldabex.Core.Enums
{
    /// <summary>
    /// A user's position in an organisation unit.
    /// </summary>
    public enum OrganisationUnitPosition
    {
        Employee
    }
}
