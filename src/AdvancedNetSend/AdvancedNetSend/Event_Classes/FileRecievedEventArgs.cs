using System;
using System.IO;
using System.Net;

/// <summary>
/// FileName is only the name the sender put in the package. FileData holds the whole file.
/// </summary>
public class FileRecievedEventArgs : EventArgs {

    public IPAddress IP = null;

    public string FileName = null;
    public byte[] FileData = null;

    public FileRecievedEventArgs(IPAddress IP, string FileName, byte[] FileData) {
        this.IP = IP;
        this.FileName = FileName;
        this.FileData = FileData;
    }

    /// <summary>
    /// File.WriteAllBytes creates the file, or overwrites it if it exists.
    /// </summary>
    public void SaveFile(string Path) {
        //Summery:
        //Saves the given file to a specific path

        //Interface:
        //SaveFile(Path):
        //	Path = The place to save the file

        File.WriteAllBytes(Path, FileData);
    }
}
