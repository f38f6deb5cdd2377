/*
 * Queues a follow-up publishing request as a pre-publishing step. ExecutePrePublishing reads this
 * plugin's options from the job XML through ParseOptions and takes the first collected parameter
 * as the source path. It then builds a new job with no pre or post actions, sets its source and
 * destination, and adds it to a queue. The queue's connection string comes from the plugin
 * assembly's own configuration file. OptionsXML gives a default option descriptor when none has
 * been parsed.
 */
using pellenix.publisher.service;
using pellenix.publisher.system;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace pellenix.publisher.plugins
{
  public class PreActionParameterNewRequest : IPublishingAction, IActionOptions
  {
    /// <summary>
    /// Коренной элемент из файла с описанием PrePublishing действий
    /// </summary>
    protected XElement m_options;
    /// <summary>
    /// Namespace of every pubcore element read from the job XML and created for option descriptors.
    /// </summary>
    protected XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";
    /// <summary>
    /// Holds the nonblank option keys and option values in document order; ExecutePrePublishing
    /// uses the first entry as the source path.
    /// </summary>
    protected List<string> m_parameters = new List<string>();
    protected string m_commandline = string.Empty;

    bool IPublishingAction.IsVisible
    {
      get
      {
        return true;
      }
    }

    string IPublishingAction.Description
    {
      get
      {
        return "Create new request for job";
      }
    }

    bool IPublishingAction.ExecutePrePublishing(PublishingJob job)
    {
      bool flag = false;
      // When no matching extern element is found, m_parameters keeps whatever an earlier parse or
      // OptionsXML left in it.
      this.ParseOptions(job.XML.Root.Safe(x => x.Element(this.m_pc + "actions")));
      string name = Assembly.GetExecutingAssembly().GetName().Name;
      System.Configuration.Configuration pluginConfiguration = this.GetPluginConfiguration();
      if (pluginConfiguration == null)
        throw new Exception("No config file for PreActionNewRequest plugin");
      // The queue client is named by the assembly name plus the process id, e.g. name followed by
      // "1234", and is disposed when the block ends.
      using (QueueSupplier queueSupplier = new QueueSupplier(this.GetAppSetting(pluginConfiguration, "ConnectionString"), name + Process.GetCurrentProcess().Id.ToString()))
      {
        PublishingJob publishingJob;
        // With no parameters nothing is queued and the method returns false.
        if (this.m_parameters != null && this.m_parameters.Count > 0)
        {
          // Both action lists are cleared, so the queued job runs no pre or post actions and does
          // not queue another request from this plugin.
          publishingJob = new PublishingJob(job.XML);
          publishingJob.PrePublishingActions.Clear();
          publishingJob.PostPublishingActions.Clear();
          // A relative path is resolved against the current directory, and the destination adds
          // ".3D", e.g. C:\in\model.obj gives C:\in\model.obj.3D.
          publishingJob.Source = Path.GetFullPath(this.m_parameters[0]);
          publishingJob.Destination = publishingJob.Source + ".3D";
          // Success means AddRequest returned a value greater than zero.
          flag = queueSupplier.AddRequest(publishingJob.XML, -1L, null, 1) > 0L;
        }
      }
      return flag;
    }

    bool IPublishingAction.ExecutePostPublishing(PublishingJob job, ref PublishingResult result)
    {
      return true;
    }

    string IActionOptions.OptionsHelp
    {
      get
      {
        return "Syntax: sourcefilename" + Environment.NewLine + "\tsourcefilename - Source file name;";
      }
    }

    XElement IActionOptions.OptionsXML
    {
      get
      {
        // The one-option descriptor is built only when no options were parsed or added; because
        // its key and default are empty, it adds nothing to m_parameters.
        if (this.m_options == null)
          this.AddParameter("sourcefilename", "Source file name", true, "", "", "string", "", "");
        return this.m_options;
      }
    }

    private bool AddParameter(string uniqName, string displayName, bool required, string description, string key, string type, string options, string defaultValue)
    {
      // The first call creates the options element and resets the lists derived from it.
      if (this.m_options == null)
      {
        this.m_options = new XElement(this.m_pc + "options");
        this.m_parameters.Clear();
        this.m_commandline = string.Empty;
      }
      this.m_options.Add(new XElement(this.m_pc + "option", new XAttribute("name", uniqName), new XAttribute("displayName", displayName), new XAttribute("required", required.ToString()), new XAttribute("description", description), new XAttribute("key", key), new XAttribute("type", type), new XAttribute("options", options), new XAttribute("defaultValue", defaultValue)));
      if (!string.IsNullOrEmpty(key) && !string.IsNullOrWhiteSpace(key))
        this.m_parameters.Add(key);
      if (!string.IsNullOrEmpty(defaultValue) && !string.IsNullOrWhiteSpace(defaultValue))
        this.m_parameters.Add(defaultValue);
      // The key and default are joined by a space and trimmed, e.g. "-s" and "a.obj" give "-s
      // a.obj"; if both are empty the result is "".
      string strRight = string.Format("{0} {1}", key, defaultValue).Trim();
      if (!string.IsNullOrEmpty(this.m_commandline) && !string.IsNullOrEmpty(strRight))
        this.m_commandline += " ";
      this.m_commandline += strRight;
      return true;
    }

    private bool ParseOptions(XElement xelActions)
    {
      if (xelActions == null)
        return false;
      XElement xelOptions = null;
      foreach (XElement xelExtern in xelActions.Elements(this.m_pc + "extern").ToList<XElement>())
      {
        XAttribute actionClass = xelExtern.Safe(x => x.Element(this.m_pc + "assembly")).Safe(x => x.Attribute("class"));
        // Only the first extern whose assembly class names this plugin is used.
        if (actionClass != null && actionClass.Value.Equals("pellenix.publisher.plugins.PreActionParameterNewRequest"))
        {
          xelOptions = xelExtern.Safe(x => x.Element(this.m_pc + "options"));
          break;
        }
      }
      if (xelOptions == null)
        return false;
      // The job's options element replaces any descriptor built by OptionsXML.
      this.m_options = xelOptions;
      this.m_parameters.Clear();
      this.m_commandline = string.Empty;
      foreach (XElement xelement in this.m_options.Elements(this.m_pc + "option").ToList<XElement>())
      {
        // The key is added before the value, so an option with key "-s" and value "a.obj" makes
        // m_parameters[0] "-s", not the path.
        if (!string.IsNullOrWhiteSpace(xelement.Attribute((XName) "key").Value))
          this.m_parameters.Add(xelement.Attribute((XName) "key").Value);
        if (!string.IsNullOrWhiteSpace(xelement.Value))
          this.m_parameters.Add(xelement.Value);
        string strRight = string.Format("{0} {1}", (object) xelement.Attribute((XName) "key").Value, (object) xelement.Value).Trim();
        if (!string.IsNullOrWhiteSpace(strRight))
        {
          if (!string.IsNullOrEmpty(this.m_commandline))
            this.m_commandline += " ";
          this.m_commandline += strRight;
        }
      }
      return true;
    }

    private System.Configuration.Configuration GetPluginConfiguration()
    {
      System.Configuration.Configuration configuration = null;
      string location = this.GetType().Assembly.Location;
      try
      {
        // Opens the config belonging to the plugin DLL, not the host executable; any failure gives
        // null, which ExecutePrePublishing turns into an exception.
        configuration = ConfigurationManager.OpenExeConfiguration(location);
      }
      catch (Exception)
      {
      }
      return configuration;
    }

    private string GetAppSetting(System.Configuration.Configuration config, string key)
    {
      // A missing config, a missing key and an empty value all give an empty string.
      if (config == null)
        return string.Empty;
      KeyValueConfigurationElement configurationElement = config.AppSettings.Settings[key];
      if (configurationElement != null)
      {
        string str = configurationElement.Value;
        if (!string.IsNullOrEmpty(str))
          return str;
      }
      return string.Empty;
    }
  }
}
