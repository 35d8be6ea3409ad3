// Stand-in for Dataverse, the organization that loads and calls the plug-in: FakeXrmEasy's in-memory
// organization, loaded with records given as lines "SchemaName guid".
using System;
using System.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.Enums;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using FakeXrmEasy.Middleware;
using FakeXrmEasy.Middleware.Crud;
using FakeXrmEasy.Middleware.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace Stubs
{
    public static class Organization
    {
        public static IXrmFakedContext Load(string[] lines)
        {
            IXrmFakedContext context = MiddlewareBuilder.New()
                .AddCrud()
                .AddFakeMessageExecutors(typeof(Organization).Assembly)
                .UseCrud()
                .UseMessages()
                .SetLicense(FakeXrmEasyLicense.RPL_1_5)
                .Build();
            string[][] records = lines.Select(line => line.Split(' ')).ToArray();
            context.InitializeMetadata(records.Select(record => record[0]).Distinct()
                .Select(name => new EntityMetadata() { SchemaName = name, LogicalName = name.ToLower() }));
            context.Initialize(records.Select(record => new Entity(record[0].ToLower(), new Guid(record[1]))));
            return context;
        }
    }

    public class RetrieveAllEntitiesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request)
        {
            return request is RetrieveAllEntitiesRequest;
        }

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext context)
        {
            RetrieveAllEntitiesResponse response = new RetrieveAllEntitiesResponse();
            // Ignores the request's EntityFilters and RetrieveAsIfPublished, unlike Dataverse, and
            // returns only metadata loaded from the record lines, each with just SchemaName and
            // LogicalName set.
            response.Results["EntityMetadata"] = context.CreateMetadataQuery().ToArray();
            return response;
        }

        public Type GetResponsibleRequestType()
        {
            return typeof(RetrieveAllEntitiesRequest);
        }
    }
}
