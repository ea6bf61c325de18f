namespace EventAggregatorModel
{
    /// <summary>
    /// Marks a message that can be published through the <see cref="EventAggregator"/>.
    /// </summary>
    public interface IEventAggregatorItem
    {
    }
}
