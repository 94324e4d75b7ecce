/*
 * Reads the PrivateServer app setting as a flag; a missing or non-boolean value counts as false,
 * and parsing ignores case.
 */
using System;
using System.Configuration;

namespace aqua.BusinessLogic.ServerSide.Util
{
  internal class ServerPropertyHelper
  {
    internal static bool IsPrivateServer()
    {
      string privateServerStr = ConfigurationManager.AppSettings["PrivateServer"];

      if (privateServerStr != null && Boolean.TryParse(privateServerStr, out var privateServer))
      {
        return privateServer;
      }
      else
      {
        return false;
      }
    }
  }
}
