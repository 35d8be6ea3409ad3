/*
 * Looks up which entity type holds a given GUID, taking a new_guidfinder record from the Target
 * input and writing the answer back onto that same Target entity. The names to search come from
 * new_filterentities, or, when new_entitiestoquery is 100000000, from the schema names of every
 * entity in the metadata. Each name is tried in order with Retrieve, and the search ends at the
 * first record found.
 */
using System;
using System.Text;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Metadata;
using System.Linq;

namespace GuidFinder_Plugin
{
    public class GuidFinder_Plugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            ITracingService trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Queries run as context.UserId, so Retrieve only sees records that user can read.
            IOrganizationService service = factory.CreateOrganizationService(context.UserId);
            if (context.InputParameters.Contains("Target") && context.InputParameters["Target"] is Entity)
            {
                Entity entity = (Entity)context.InputParameters["Target"];
                if (entity.LogicalName != "new_guidfinder") return;

                string guidToFind = (string)entity["new_guidtofind"];
                OptionSetValue entitiesToQuery = (OptionSetValue)entity["new_entitiestoquery"];
                string filterEntities = "";
                if (entity.Contains("new_filterentities")) {
                    filterEntities = (string)entity["new_filterentities"];
                }
                // Any other option value keeps new_filterentities as given, or an empty string
                // when that attribute is absent.
                if (entitiesToQuery.Value == 100000000) {
                    // Only entity-level metadata is needed, since just the names are used.
                    RetrieveAllEntitiesRequest req = new RetrieveAllEntitiesRequest() {
                        EntityFilters = EntityFilters.Entity,
                        RetrieveAsIfPublished = true
                    };

                    RetrieveAllEntitiesResponse response = (RetrieveAllEntitiesResponse) service.Execute(req);

                    StringBuilder all = new StringBuilder();
                    foreach (EntityMetadata meta in response.EntityMetadata) {
                        // The comma is added before every name except the first, giving a list
                        // such as account,contact.
                        if (all.Length > 0)
                            all.Append(",");

                        all.Append(meta.SchemaName.ToLower());
                    }
                    filterEntities = all.ToString();
                }
                StringBuilder sb = new StringBuilder();
                string found = "";
                // An empty filter splits into one empty name, which fails Retrieve and is logged
                // as NONE.
                string[] entities = filterEntities.Split(",".ToCharArray());
                for (int i = 0; i < entities.Length; i++)
                {
                    string logicalName = entities[i];
                    Entity theEntity = null;
                    // Any exception, such as an unknown entity name or a GUID string that cannot
                    // be parsed, counts as not found.
                    try {
                        theEntity = service.Retrieve(logicalName, new Guid(guidToFind), new ColumnSet(true));
                    } catch (Exception) {
                        //Doesn't exist
                    }
                    // Log lines are numbered by index, for example "0: account ---> NONE" then "1:
                    // contact ---> FOUND!".
                    if (sb.Length > 0)
                        sb.Append(System.Environment.NewLine);
                    sb.Append(i.ToString());
                    sb.Append(": ");
                    if (theEntity != null) {
                        sb.Append(logicalName);
                        sb.Append(" ---> FOUND!");
                        found = logicalName;
                        // Entities after the first match are neither queried nor logged.
                        break;
                    } else {
                        sb.Append(logicalName);
                        sb.Append(" ---> NONE");
                    }
                }
                // found is still empty when no entity matched.
                entity["new_foundentity"] = found;
                entity["new_executionlog"] = sb.ToString();
            }
        }
    }
}
