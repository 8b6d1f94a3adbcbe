/*
 * Platform service that saves picture data under a name and location.
 */
using System.IO;

namespace Shared.Interfaces
{
    public interface IFileService
    {
        string SavePicture(string name, Stream data, string location = "temp");
    }
}
