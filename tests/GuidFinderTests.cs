/*
 * Checks the GuidFinder plug-in against an in-memory organization holding an account with guid
 * One, and a contact and a lead that both have guid Two. Each test builds a Target, runs it as a
 * Create through Run, then asserts on the found entity and execution log on that same Target.
 */
using System;
using FakeXrmEasy.Plugins;
using Microsoft.Xrm.Sdk;
using Xunit;

public class GuidFinderTests
{
    private const string One = "11111111-1111-1111-1111-111111111111";
    private const string Two = "22222222-2222-2222-2222-222222222222";

    private static Entity Run(Entity target)
    {
        // A fresh organization each run keeps tests independent; contact and lead share Two, so
        // list order decides which is reported.
        Stubs.Organization.Load(new string[] { "Account " + One, "Contact " + Two, "Lead " + Two })
            .ExecutePluginWithTarget<GuidFinder_Plugin.GuidFinder_Plugin>(target, "Create", 20);
        return target;
    }

    private static Entity Finder(string guid, int entitiesToQuery, string filterEntities)
    {
        Entity target = new Entity("new_guidfinder");
        target["new_guidtofind"] = guid;
        target["new_entitiestoquery"] = new OptionSetValue(entitiesToQuery);
        target["new_filterentities"] = filterEntities;
        return target;
    }

    [Fact]
    public void TypedListStopsAtFirstTypeHoldingTheGuid()
    {
        Entity target = Run(Finder(Two, 1, "account,lead,contact"));
        Assert.Equal("lead", target["new_foundentity"]);
        // Log lines count from zero and are joined by Environment.NewLine; contact never appears,
        // since the search ends at lead.
        Assert.Equal("0: account ---> NONE" + Environment.NewLine + "1: lead ---> FOUND!", target["new_executionlog"]);
    }

    [Fact]
    public void EveryTypeComesFromMetadataInsteadOfTheList()
    {
        // With option 100000000, account is expected even though the list names only contact.
        Entity target = Run(Finder(One, 100000000, "contact"));
        Assert.Equal("account", target["new_foundentity"]);
        Assert.EndsWith("account ---> FOUND!", (string)target["new_executionlog"]);
    }

    [Fact]
    public void EarlierResultIsReplaced()
    {
        Entity target = Finder(One, 1, "account");
        target["new_foundentity"] = "lead";
        target["new_executionlog"] = "0: lead ---> FOUND!";
        Run(target);
        Assert.Equal("account", target["new_foundentity"]);
        Assert.Equal("0: account ---> FOUND!", target["new_executionlog"]);
    }

    [Fact]
    public void MalformedGuidLogsEveryTypeNone()
    {
        Entity target = Run(Finder("not-a-guid", 1, "account,contact"));
        Assert.Equal("", target["new_foundentity"]);
        Assert.Equal("0: account ---> NONE" + Environment.NewLine + "1: contact ---> NONE", target["new_executionlog"]);
    }

    [Fact]
    public void OtherEntityIsLeftUntouched()
    {
        Entity target = new Entity("account");
        target["new_guidtofind"] = One;
        Run(target);
        // Only the guid attribute remains, so nothing is written to a Target of another type.
        Assert.Single(target.Attributes);
    }
}
