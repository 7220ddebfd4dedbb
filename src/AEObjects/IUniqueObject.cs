using System;

namespace SelvoVan.AEObjects
{
    /// <summary>
    /// An object that the configuration tells apart by its id.
    /// </summary>
    public interface IUniqueObject
    {
        Guid UniqueId { get; }
    }
}
