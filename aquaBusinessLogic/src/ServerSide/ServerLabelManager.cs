/*
 * Passes each call straight to LabelDataManager and returns its result unchanged. GetLabelList is
 * the only public instance member; the other members are internal static helpers.
 */
namespace aqua.BusinessLogic.ServerSide;

using System.Collections.Generic;

using log4net;

using aqua.Dto;
using aqua.Dto.Label;
using aqua.DataAccess;
using aqua.Utils;

public class ServerLabelManager : IServerLabelManager
{
    private static ILog _Log = LogManager.GetLogger(typeof(ServerLabelManager));

    internal static Label SaveLabel(Label newLabel)
    {
        // Returns the label handed back by LabelDataManager, not the argument.
        var label = LabelDataManager.SaveLabel(newLabel);

        return label;
    }

    internal static void DeleteLabel(int labelId)
    {
        LabelDataManager.DeleteLabel(labelId);
    }

    public IList<Label> GetLabelList(int projectId, ObjectTypeMask typeMask, IEnumerable<int> filterIds = null)
    {
        // filterIds defaults to null and is forwarded as given; LabelDataManager decides what null
        // means.
        return LabelDataManager.GetLabelList(projectId, typeMask, filterIds);
    }

    internal static Label GetLabelById(int labelId)
    {
        return LabelDataManager.GetLabelById(labelId);
    }

    internal static IList<LabelReference> GetLabelReferencesById(IEnumerable<int> labelIds)
    {
        return LabelDataManager.GetLabelReferencesById(labelIds);
    }

    internal static IList<LabelWithSubLabels> GetLabelWithSubLabelsById(IEnumerable<int> labelIds)
    {
        return LabelDataManager.GetLabelWithSubLabelsById(labelIds);
    }
}
