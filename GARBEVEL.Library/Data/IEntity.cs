namespace GARBEVEL.Library.Data
{
    /// <summary>
    /// A row that a <see cref="Manager{T}"/> keeps: ID is 0 until the row is first saved.
    /// </summary>
    public interface IEntity
    {
        int ID { get; set; }
    }
}
