/*
 * Runs the plug-in against jobs built from XML strings by Job and Extern, then inspects the
 * request files left in the queue folder under each test's own temporary directory. xUnit makes a
 * new instance per test, so the constructor and Dispose give every test a fresh current directory
 * and remove it afterwards.
 */
using pellenix.publisher.service;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace pellenix.publisher.plugins.tests
{
  // One class: each test runs in a folder of its own, made the current one, where the queue lands.
  public class PreActionParameterNewRequestTests : IDisposable
  {
    private const string Class = "pellenix.publisher.plugins.PreActionParameterNewRequest";
    private static readonly XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";
    /// <summary>
    /// A new temporary folder per instance, so relative paths such as queue and model.stp are
    /// expected to resolve inside it.
    /// </summary>
    private readonly string m_folder = Directory.CreateTempSubdirectory().FullName;
    private readonly PreActionParameterNewRequest m_plugin = new PreActionParameterNewRequest();

    public PreActionParameterNewRequestTests()
    {
      Directory.SetCurrentDirectory(this.m_folder);
    }

    public void Dispose()
    {
      // Leave the folder first so it is no longer the current directory when it is deleted with
      // its contents.
      Directory.SetCurrentDirectory(Path.GetTempPath());
      Directory.Delete(this.m_folder, true);
    }

    private static XDocument Job(string actions)
    {
      return XDocument.Parse("<pc:job xmlns:pc='http://www.pellenix.com/namespaces/pubcore'><pc:source>a.dwg</pc:source>" + actions + "</pc:job>");
    }

    private static string Extern(string className, string sourceFileName)
    {
      return "<pc:extern><pc:assembly class='" + className + "'/><pc:options><pc:option name='sourcefilename' key=''>" + sourceFileName + "</pc:option></pc:options></pc:extern>";
    }

    private string[] Queued()
    {
      string queue = Path.Combine(this.m_folder, "queue");
      // No queue folder means nothing was queued, so an empty array lets Assert.Empty pass.
      return Directory.Exists(queue) ? Directory.GetFiles(queue) : new string[0];
    }

    [Fact]
    public void PrePublishingQueuesACopyOfTheJobForTheSourceFile()
    {
      // Three externs: another class's pre-action, a post action, and the plug-in's own naming
      // model.stp.
      XDocument xml = Job("<pc:actions>" + Extern("other.Action", "other.stp") + "<pc:extern post='true'/>" + Extern(Class, "model.stp") + "</pc:actions>");
      PublishingJob job = new PublishingJob(xml);
      IPublishingAction action = this.m_plugin;

      Assert.True(action.ExecutePrePublishing(job));

      XDocument request = XDocument.Load(Assert.Single(this.Queued()));
      string source = Path.Combine(this.m_folder, "model.stp");
      Assert.Equal(source, (string) request.Root.Element(m_pc + "source"));
      // For example, with folder /tmp/x the request should read source /tmp/x/model.stp and
      // destination /tmp/x/model.stp.3D.
      Assert.Equal(source + ".3D", (string) request.Root.Element(m_pc + "destination"));
      Assert.Empty(request.Descendants(m_pc + "extern"));
      // The job's own XML must come out unchanged.
      Assert.True(XNode.DeepEquals(xml, job.XML));
      PublishingResult result = new PublishingResult();
      Assert.True(action.ExecutePostPublishing(job, ref result));
    }

    [Theory]
    [InlineData("<pc:actions>{0}</pc:actions>")]
    [InlineData("")]
    public void PrePublishingWithoutSourceFileNameQueuesNothing(string actions)
    {
      // In the second case the format string has no placeholder, so the job has no actions at all;
      // the first has the plug-in's extern with an empty file name.
      Assert.False(((IPublishingAction) this.m_plugin).ExecutePrePublishing(new PublishingJob(Job(string.Format(actions, Extern(Class, ""))))));
      Assert.Empty(this.Queued());
    }

    [Fact]
    public void OptionsXmlIsTheDefaultOptionUntilAJobGivesItsOwn()
    {
      IActionOptions options = this.m_plugin;
      XElement option = Assert.Single(options.OptionsXML.Elements(m_pc + "option"));
      Assert.Equal("sourcefilename", (string) option.Attribute("name"));
      Assert.Equal("True", (string) option.Attribute("required"));

      PublishingJob job = new PublishingJob(Job("<pc:actions>" + Extern(Class, "model.stp") + "</pc:actions>"));
      ((IPublishingAction) this.m_plugin).ExecutePrePublishing(job);
      Assert.True(XNode.DeepEquals(job.XML.Descendants(m_pc + "options").Single(), options.OptionsXML));
    }
  }
}
