/*
 * Builds burndown chart data for a sprint from per-item history snapshots. The sprint's working
 * days are generated first. For each day, every item's last applicable snapshot gives its points
 * in scope and its closed points, and these are summed per day. The sums feed two series: an ideal
 * timeline that spreads the remaining scope evenly over the remaining days and takes in scope
 * changes as they appear, and an effective series of open points up to the given point in time.
 * The lookup service decides which statuses count as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using aqua.DashboardNG.Widget;
using aqua.DashboardNG.Widget.Data;
using aqua.Dto.Agile;
using aqua.Dto.SimpleHistory;
using aqua.Interfaces;
using aqua.Services.Lookup;

namespace aqua.BusinessLogic.ServerSide.Burndown
{
    public class BurndownChartManager : IBurndownChartManager
    {
        private readonly ISimpleHistoryManager _simpleHistoryManager;
        private readonly ILookupService _lookupService;

        public BurndownChartManager(ISimpleHistoryManager simpleHistoryManager, ILookupService lookupService)
        {
            _simpleHistoryManager = simpleHistoryManager;
            _lookupService = lookupService;
        }


        public BurndownChartData GetBurnDownChartData(Sprint sprint, DateTime pointInTime, IList<ItemSimpleHistory> fixedSimpleHistoryItems)
        {
            // Returns null for a missing sprint, a missing start or end, or a start date not
            // strictly before the end date; times of day are ignored.
            if (sprint == null)
            {
                return null;
            }

            if (sprint.Start == null || sprint.End == null)
            {
                return null;
            }

            if (sprint.Start.Value.Date >= sprint.End.Value.Date)
            {
                return null;
            }


            // Given history items take precedence, so callers can pass a fixed set instead of
            // loading the sprint's history.
            IList<ItemSimpleHistory> simpleHistoryItems = fixedSimpleHistoryItems ?? _simpleHistoryManager.GetSimpleHistoryItemsForSprint(sprint.Id);

            DateTime sprintStart = sprint.Start.Value.Date;

            DateTime sprintEnd = sprint.End.Value.Date;

            IList<DateTime> days = GenerateDays(sprintStart, sprintEnd, DefaultWorkingDayChecker);
            IList<Tuple<decimal, decimal>> pointsForDays = GetPointsForDays(simpleHistoryItems, sprint.Id, days);

            // day values come spontaneously from history and backlog change, so if there are iterations with zero state change
            // there are e.g. weekends in timeline --> timeline must be calculated, too 
            List<BurndownChartValue> timeline = new List<BurndownChartValue>();
            // effective values come from history and ideal burndown assumes this all day always (no exceptions, equal distribution)
            List<BurndownChartValue> effective = new List<BurndownChartValue>();

            // Both series start with the scope of the first working day as an extra leading point,
            // so the timeline ends up with days.Count + 1 entries.
            decimal finalPointsProbablyMissed = pointsForDays[0].Item1;
            timeline.Add(new BurndownChartValue(finalPointsProbablyMissed));
            effective.Add(new BurndownChartValue(finalPointsProbablyMissed));

            #region timeline

            decimal timelinePointsForDay = finalPointsProbablyMissed;
            decimal currentSize = finalPointsProbablyMissed;
            int todayIndex = -1;

            for (int i = 0; i < days.Count; i++)
            {
                Tuple<decimal, decimal> pair = pointsForDays[i];
                DateTime day = days[i];

                decimal points = pair.Item1;
                decimal pointsClosed = pair.Item2;


                // Number of working days left, counting this one.
                int dayCount = days.Count - i;

                // did it change?
                decimal diff = points - currentSize;

                // Scope changes are added to the remaining ideal value before the day's share is
                // taken. Example with 5 days and 10 points: shares are 10/5, 8/4, 6/3 and so on,
                // giving 8, 6, 4, 2, 0; if scope rises to 14 on the third day, 6 becomes 10, its
                // share is 10/3, and the line continues from about 6.67.
                timelinePointsForDay += diff;

                decimal pointsForThisDay = timelinePointsForDay / dayCount;

                timelinePointsForDay -= pointsForThisDay;

                // Keeps this day's scope so the next day's diff only counts a new change.
                currentSize = points;

                BurndownChartValue thisDay = new BurndownChartValue(timelinePointsForDay);

                timeline.Add(thisDay);

                #endregion

                #region effective


                // Effective values stop at the point-in-time date, so for a sprint still running
                // this series is shorter than the timeline.
                if (day <= pointInTime.Date)
                {
                    BurndownChartValue value = new BurndownChartValue(points - pointsClosed);
                    if (day == pointInTime.Date)
                    {
                        value.Estimated = true;
                        // Offset by one because of the leading start value; stays -1 when
                        // pointInTime is not one of the working days, for example on a weekend.
                        todayIndex = i + 1;
                    }
                    effective.Add(value);
                }

                #endregion
            }

            return new BurndownChartData(days, todayIndex, timeline, effective);
        }

        /// <returns>Item1: Points in scope at day, Item2: Closed points at day</returns>
        private IList<Tuple<decimal, decimal>> GetPointsForDays(IList<ItemSimpleHistory> all, int currentSprintId, IList<DateTime> days)
        {
            IEnumerable<int> itemIdsInAll = all.Select(delegate (ItemSimpleHistory ish) { return ish.ItemId; }).Distinct();
            Dictionary<int, IList<ItemSimpleHistory>> itemIdsToSortedItems = new Dictionary<int, IList<ItemSimpleHistory>>();

            // get elements of every Item id sorted
            foreach (int itemId in itemIdsInAll)
            {
                // Entries keep their original order within each item, and later processing treats
                // the last applicable entry as the item's state.
                itemIdsToSortedItems.Add(itemId, all.Where(ish => ish.ItemId == itemId).ToList());
            }


            List<Tuple<decimal, decimal>> result = new List<Tuple<decimal, decimal>>();

            foreach (DateTime day in days)
            {
                decimal dayItemInScopePoints = 0;
                decimal dayItemClosedPoints = 0;
                foreach (int itemId in itemIdsInAll)
                {

                    // Each item adds its state on this day, so the work grows with days times
                    // items times entries per item.
                    Tuple<decimal, decimal> itemsValues = GetItemPointsInDay(itemId, itemIdsToSortedItems[itemId], currentSprintId, day);
                    dayItemInScopePoints += itemsValues.Item1;
                    dayItemClosedPoints += itemsValues.Item2;
                }

                result.Add(new Tuple<decimal, decimal>(dayItemInScopePoints, dayItemClosedPoints));
            }
            return result;
        }

        /// <param name="sortedElements">history entries of the item (cannot be empty)</param>
        /// <returns>Item1: Item Points at day, Item2: Closed Item Points (of item)</returns>
        private Tuple<decimal, decimal> GetItemPointsInDay(int itemId, IList<ItemSimpleHistory> sortedElements, int currentSprintId, DateTime day)
        {
            // Checks that the list belongs to exactly the given item; an empty list also throws,
            // since it has zero distinct ids.
            List<int> distinctItemIds = sortedElements.Select(delegate (ItemSimpleHistory ish) { return ish.ItemId; }).Distinct().ToList();
            if (distinctItemIds.Count != 1)
            {
                throw new ArgumentException("Given list includes elements of more than one item: " + distinctItemIds.Count);
            }
            else if (distinctItemIds[0] != itemId)
            {
                throw new ArgumentException("Given list includes elements of different item: " + distinctItemIds[0] + " vs " + itemId);
            }

            decimal itemPointsAtDay = 0;
            decimal closedItemPointsAtDay = 0;

            foreach (ItemSimpleHistory element in sortedElements)
            {
                // Entries created after the day are ignored; among the rest, the last one in list
                // order wins because each overwrites the values.
                if (!(element.CreationDate.Date <= day.Date)) // not yet valid
                {
                    continue;
                }

                bool isDone = IsDone(element);

                // An entry that places the item outside this sprint or in the recycle bin drops it
                // to zero, so an item moved out and back counts again only from the later entry.
                if (element.SprintId is null || element.SprintId != currentSprintId || element.InRecycleBin)
                {
                    itemPointsAtDay = 0;
                    closedItemPointsAtDay = 0;
                    continue;
                }

                itemPointsAtDay = element.Points;
                // Closed points are the item's full points when its status is accepting and zero
                // otherwise, with no partial credit.
                closedItemPointsAtDay = isDone ? element.Points : 0;
            }

            return new Tuple<decimal, decimal>(itemPointsAtDay, closedItemPointsAtDay);
        }

        private bool IsDone(ItemSimpleHistory item)
        {
            // Status 0 counts as no status and is not done, without asking the lookup service.
            if (item.Status == 0)
            {
                return false;
            }

            return _lookupService.GetFieldValueById(item.Status).AgileStatusIsAccepting;
        }

        /// <summary>
        /// Walks calendar days from start to end inclusive and keeps those the predicate accepts; a
        /// Monday to next-Monday sprint gives 6 days with the default checker.
        /// </summary>
        private static IList<DateTime> GenerateDays(DateTime start, DateTime end, Predicate<DateTime> isWorkingDayDelegate)
        {
            List<DateTime> result = new List<DateTime>();

            DateTime next = start.Date;
            while (next < end.Date.AddDays(1))
            {
                if (isWorkingDayDelegate(next))
                {
                    result.Add(next);
                }
                next = next.AddDays(1);
            }

            return result;
        }

        /// <summary>
        /// Only Saturday and Sunday are excluded; holidays are not considered.
        /// </summary>
        private static bool DefaultWorkingDayChecker(DateTime date)
        {
            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
            {
                return false;
            }

            return true;
        }
    }
}
