namespace AlohaRelay
{
    /// <summary>
    /// the object that contains info on a discovered controller
    /// provides its ID, which is unique to a particular controller
    /// and an IP address aasociated with the device on the network
    /// </summary>
    public interface IControllerInfo
    {

		/// <summary>
		/// the unique id of the controller.
		/// </summary>
		string ID { get; }

		/// <summary>
		/// returns an IP address of the controller as it was discovered on the network.
		/// </summary>
		string Address { get; }
	}
}
