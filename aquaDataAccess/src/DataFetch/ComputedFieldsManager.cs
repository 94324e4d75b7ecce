/*
 * Computes the test cases and test scenarios linked to a batch of requirements and stores them on
 * each requirement as JSON strings. Dependency rows are read in two queries, one per link
 * direction, so a link is found whether the requirement is ItemA or ItemB. Both projections are
 * merged into one in-memory list, timed and logged, and then filtered per requirement. Linked
 * items in the recycle bin are excluded.
 */
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Requirements;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace aqua.DataAccess.DataFetch
{
    public class ComputedFieldsManager : IComputedFieldsManager
    {
        public void FillRequirementLinkedDependencies(ISession _session, IList<aquaBaseObject> resultItems)
        {
            List<int> ids = resultItems.Select(p => p.Id).ToList();
            Stopwatch sw = Stopwatch.StartNew();
            // The requirement is ItemA here, and the other end must be a test case or test
            // scenario that is not in the recycle bin; the ids list is part of the query filter.
            var queryA = _session.Query<Dependency>()
                .Where(p => ids.Contains(p.ItemA.Id) && p.ItemB.InRecycleBin == false && (p.ItemB.ObjectType == ObjectType.TestCase || p.ItemB.ObjectType == ObjectType.TestScenario));
            var depA = queryA.Select(p => new { RequirementId = p.ItemA.Id, TCTSId = p.ItemB.Id, TCTSObjectType = p.ItemB.ObjectType, TCTSName = p.ItemB.Name }).ToList();

            // This query swaps the roles, and its projection puts the requirement end into
            // RequirementId so both lists share one shape.
            var queryB = _session.Query<Dependency>()
                .Where(p => ids.Contains(p.ItemB.Id) && p.ItemA.InRecycleBin == false && (p.ItemA.ObjectType == ObjectType.TestCase || p.ItemA.ObjectType == ObjectType.TestScenario));
            var depB = queryB.Select(p => new { RequirementId = p.ItemB.Id, TCTSId = p.ItemA.Id, TCTSObjectType = p.ItemA.ObjectType, TCTSName = p.ItemA.Name }).ToList();

            depA.AddRange(depB);
            log4net.LogManager.GetLogger("QueryPerformance").
                DebugFormat("Requirements.FillRequirementLinkedDependencies took {0} ms, returned {1} records", sw.ElapsedMilliseconds, depA.Count);
            foreach (var r in resultItems)
            {
                // Every item is cast to Requirement, so any other type in resultItems throws
                // InvalidCastException.
                Requirement requirement = (Requirement)r;
                // Each property gets a JSON array of Id/Name objects with the highest id first,
                // e.g. links to test cases 5 and 9 give 9 then 5; with no links it is an empty
                // array.
                requirement.LinkedTestCases = JsonConvert.SerializeObject(
                        depA.Where(p => p.RequirementId == requirement.Id && p.TCTSObjectType == ObjectType.TestCase).OrderByDescending(p => p.TCTSId).Select(p => new { Id = p.TCTSId, Name = p.TCTSName }).ToList()
                    );

                requirement.LinkedTestScenarios = JsonConvert.SerializeObject(
                        depA.Where(p => p.RequirementId == requirement.Id && p.TCTSObjectType == ObjectType.TestScenario).OrderByDescending(p => p.TCTSId).Select(p => new { Id = p.TCTSId, Name = p.TCTSName }).ToList()
                    );
            }
        }
    }
}
