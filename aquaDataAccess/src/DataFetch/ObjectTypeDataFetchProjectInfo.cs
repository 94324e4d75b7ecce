/*
 * Pairs an ObjectType with its IDataFetchProjectInfo, so a list of such pairs can be passed as one
 * argument, as TestJobExecutionDataFetchManager's constructor takes it.
 */
using System;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using NHibernate;
using aqua.DataFetch;
using aqua.DataAccess.Filtering;
using aqua.Utils.Touples;
using Relation = aqua.Utils.Touples.Trio<string, string, System.ValueTuple<string, string>>;

namespace aqua.DataAccess.DataFetch
{
  public class ObjectTypeDataFetchProjectInfo
  {
    public ObjectTypeDataFetchProjectInfo(ObjectType _objectType, IDataFetchProjectInfo _dataFetchProjectInfo)
    {
      ObjectType = _objectType;
      DataFetchProjectInfo = _dataFetchProjectInfo;
    }
    public ObjectType ObjectType { get; set; }
    public IDataFetchProjectInfo DataFetchProjectInfo { get; set; }
  }
}
