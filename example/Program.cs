/*
 * Loads a job from the XML file named by the first command-line argument, runs the plug-in through
 * both its interfaces, and prints its description, options help, options XML and both publishing
 * results in lower case.
 */
using pellenix.publisher.plugins;
using pellenix.publisher.service;
using System;
using System.Xml.Linq;

PublishingJob job = new PublishingJob(XDocument.Load(args[0]));
PreActionParameterNewRequest plugin = new PreActionParameterNewRequest();
IPublishingAction action = plugin;
IActionOptions options = plugin;
Console.WriteLine(action.Description);
Console.WriteLine(options.OptionsHelp);
Console.WriteLine(options.OptionsXML);
Console.WriteLine("ExecutePrePublishing: " + action.ExecutePrePublishing(job).ToString().ToLower());
PublishingResult result = new PublishingResult();
Console.WriteLine("ExecutePostPublishing: " + action.ExecutePostPublishing(job, ref result).ToString().ToLower());
