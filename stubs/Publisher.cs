// Stand-in for the Pellenix Publisher host: the types through which it calls its plug-ins.
using System.Linq;
using System.Xml.Linq;

namespace pellenix.publisher.service
{
  public interface IPublishingAction
  {
    bool IsVisible { get; }
    string Description { get; }
    bool ExecutePrePublishing(PublishingJob job);
    bool ExecutePostPublishing(PublishingJob job, ref PublishingResult result);
  }

  public interface IActionOptions
  {
    string OptionsHelp { get; }
    XElement OptionsXML { get; }
  }

  public class PublishingResult
  {
  }

  /// <summary>
  /// A job on its own copy of the job XML: pc:source, pc:destination and pc:actions/pc:extern
  /// (an extern with post="true" runs after publishing, any other before it).
  /// </summary>
  public class PublishingJob
  {
    private static readonly XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";

    public PublishingJob(XDocument xml)
    {
      this.XML = new XDocument(xml);
      this.PrePublishingActions = new PublishingActions(this.XML, false);
      this.PostPublishingActions = new PublishingActions(this.XML, true);
    }

    public XDocument XML { get; }

    public PublishingActions PrePublishingActions { get; }

    public PublishingActions PostPublishingActions { get; }

    public string Source
    {
      get { return (string) this.XML.Root.Element(m_pc + "source"); }
      set { this.XML.Root.SetElementValue(m_pc + "source", value); }
    }

    public string Destination
    {
      get { return (string) this.XML.Root.Element(m_pc + "destination"); }
      set { this.XML.Root.SetElementValue(m_pc + "destination", value); }
    }

    public class PublishingActions
    {
      private readonly XDocument m_xml;
      private readonly bool m_post;

      internal PublishingActions(XDocument xml, bool post)
      {
        this.m_xml = xml;
        this.m_post = post;
      }

      public void Clear()
      {
        this.m_xml.Root.Elements(m_pc + "actions").Elements(m_pc + "extern").Where(x => ((bool?) x.Attribute("post") ?? false) == this.m_post).Remove();
      }
    }
  }
}
