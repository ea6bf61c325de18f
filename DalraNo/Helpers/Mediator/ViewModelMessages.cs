namespace DalraNo.Helpers.Mediator
{
    internal enum ViewModelMessages
    {
        /// <summary>Whether the settings differ from the last loaded or saved ones (a bool).</summary>
        UnsavedChanges
    }
}
