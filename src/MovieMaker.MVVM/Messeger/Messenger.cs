namespace MovieMaker.MVVM.Messeger
{
    /// <summary>
    /// The editor's name for the messenger: the same bus as MVVMLight.Messaging.Messenger.
    /// </summary>
    public static class Messenger
    {
        public static MVVMLight.Messaging.Messenger Default
        {
            get { return MVVMLight.Messaging.Messenger.Default; }
        }
    }
}
