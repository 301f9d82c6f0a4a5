/*
 * Builds web service client proxies whose Url is the given base address with trailing slashes
 * removed and the service's endpoint file name appended.
 */
using System;
using ZalvaTro.WebServicesClient.cap;
using ZalvaTro.WebServicesClient.filetransfer;

namespace ZalvaTro.WebServicesClient
{
  public static class ClientUtils
  {
    public static FileTransferService CreateFileTransferService(String url)
    {
      FileTransferService service = new FileTransferService();
      // TrimEnd drops every trailing slash, so "base/" and "base" both give
      // "base/FileTransferService.asmx".
      service.Url = url.TrimEnd('/') + "/FileTransferService.asmx";
      return service;
    }


    public static CAP CreateCapService(String url)
    {
      CAP service = new CAP();
      service.Url = url.TrimEnd('/') + "/CAP.asmx";
      return service;
    }
  }
}
