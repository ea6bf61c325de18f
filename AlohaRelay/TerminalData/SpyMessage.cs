namespace MessageListener.AlohaSpyTypes
{
    /// <summary>
    /// A message received from a terminal; ISpyMessage carries it as its Value.
    /// </summary>
    public class SpyMessage
    {
    }
}
