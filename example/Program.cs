// The host's part: loads the records file into the stand-in for Dataverse, then runs the plug-in as
// Dataverse would on Create of a new_guidfinder Target made from the other arguments.
using System;
using System.IO;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Plugins;
using Microsoft.Xrm.Sdk;

IXrmFakedContext context = Stubs.Organization.Load(File.ReadAllLines(args[0]));
Entity target = new Entity("new_guidfinder");
target["new_guidtofind"] = args[1];
target["new_entitiestoquery"] = new OptionSetValue(int.Parse(args[2]));
if (args.Length > 3)
{
    target["new_filterentities"] = args[3];
}
context.ExecutePluginWithTarget<GuidFinder_Plugin.GuidFinder_Plugin>(target, "Create", 20);
Console.WriteLine(target["new_foundentity"]);
Console.WriteLine(target["new_executionlog"]);
