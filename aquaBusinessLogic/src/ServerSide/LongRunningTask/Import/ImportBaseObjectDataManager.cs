/*
 * Hands out custom-order values for an import, querying the base manager once and then counting up
 * locally by a fixed step.
 */
using aqua.DataAccess;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.Import
{
    public class ImportBaseObjectDataManager : BaseObjectDataManager, IBaseObjectDataManager
    {

        #region Overrides

        private long? _maxCustomOrder = null;

        long IBaseObjectDataManager.GetNextPossibleCustomOrder()
        {
            if (!_maxCustomOrder.HasValue)
            {
                _maxCustomOrder = BaseObjectDataManager.GetNextPossibleCustomOrder();
            }
            else
            {
                // For example, if the first call returned N, the second returns N plus
                // CUSTOM_ORDER_STEP.
                _maxCustomOrder = _maxCustomOrder + BaseObjectDataManager.CUSTOM_ORDER_STEP;
            }
            return _maxCustomOrder.Value;
        }

        #endregion
    }
}
