// Stand-in for the Pellenix Publisher's request queue: one XML file per request in the folder that the connection string names.
using System;
using System.IO;
using System.Xml.Linq;

namespace pellenix.publisher.system
{
  public class QueueSupplier : IDisposable
  {
    private readonly string m_folder;

    public QueueSupplier(string connectionString, string clientName)
    {
      this.m_folder = connectionString;
    }

    /// <returns>the id of the stored request</returns>
    public long AddRequest(XDocument xml, long parentId, DateTime? startTime, int priority)
    {
      Directory.CreateDirectory(this.m_folder);
      long id = Directory.GetFiles(this.m_folder, "*.xml").Length + 1;
      xml.Save(Path.Combine(this.m_folder, id + ".xml"));
      return id;
    }

    public void Dispose()
    {
    }
  }
}
