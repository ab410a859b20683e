namespace WelmeLia
{
    /// <summary>
    /// A folder pair of a task: the local folder is mirrored to the remote one. Both are
    /// properties, as the folder grids bind to them.
    /// </summary>
    public class BackupFolderPair
    {
        public string local { get; set; }
        public string remote { get; set; }
    }
}
