/*
 * Defines a remote file layer: connection settings, events for operation results, and methods that
 * start operations such as connecting, listing, downloading, uploading, renaming and deleting.
 * Operations like OpenConnection, ReadDirectory and DownloadFile return void. Callers learn
 * results from the matching event, for example by reading CurrentFileList after
 * DirectoryListReceived.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ZalvaTro.Download.Layers {

    /// <summary>
    /// The asset retriever downloads with Create mode.
    /// </summary>
    public enum LayerFileTransferMode { Overwrite, Skip, Append, Resume, Create }

    public interface ILayer: IDisposable {
        string HostName { get; set; }
        int Port { get; set; }
        bool UseSsoCredentials { get; set; }
        string UserName { get; set; }
        string Password { get; set; }

        event EventHandler ConnectionOpened;
        event EventHandler ConnectionClosed;

        event EventHandler DirectoryChanged;
        event EventHandler DirectoryChecked;
        event EventHandler DirectoryCreated;
        event EventHandler DirectoryListReceived;

        event EventHandler<FatalErrorEventArgs> FatalError;

        /// <summary>
        /// One declaration introduces both download events, and both carry
        /// LayerFileTransferEventArgs.
        /// </summary>
        event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress, FileDownloadComplete;
        event EventHandler<FatalErrorEventArgs> FileNotFound;

        event EventHandler<LayerFileTransferEventArgs> FileUploadProgress, FileUploadComplete;

        event EventHandler FileRemoved;
        event EventHandler FileRenamed;

        void ReadRootDirectory();

        List<LayerFileInfo> CurrentFileList { get; }
        void OpenConnection();
        void CloseConnection();

        void DeleteFile(string path);
        void SetRootDirectory(string dir);

        void DownloadStream(string remotePath, Stream stream, LayerFileTransferMode transferMode);
        void DownloadFile(string remotePath, string localPath, LayerFileTransferMode transferMode);

        void RenameFile(string oldName, string newName);
        void CreateDirectory(string dir);

        void ReadDirectory(string dir);
        void ReadDirectory(string dir, string searchPattern);

        void UploadFile(string localPath, string remotePath, LayerFileTransferMode transferMode);
        void UploadStream(Stream stream, string remotePath, LayerFileTransferMode transferMode);

        string PathCombine(string path1, string path2);
        string GetDirectory(string path);
    }
}
