/*
 * A status update that also carries load test samples; SampleList starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class LoadTestProcessElementStatusUpdate : ProcessElementStatusUpdate
    {
        public virtual IList<LoadTestSample> SampleList { get; set; } = new List<LoadTestSample>();
    }
}
