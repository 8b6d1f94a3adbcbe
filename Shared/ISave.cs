/*
 * Platform service that writes a PDF, a picture or a memory stream to storage.
 */
using System.IO;
using System.Threading.Tasks;

namespace Shared
{
    public interface ISave
    {
        Task SavePdf(MemoryStream stream);
        string SavePicture(string name, Stream data, string location = "temp");
        string Save(MemoryStream stream);
    }
}
