/*
 * Wraps one test step for a report, passing its fields through and adding its position in the test
 * case. A resolver set through SetResolver turns the step type into a display name; without one
 * the enum's own name is used.
 */
using System;
using aqua.Dto.Customization;
using aqua.Dto.TestCases;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// One test step of a test case in a report.
    /// </summary>
    [Serializable]
    public class TestStepReportItem
    {
        /// <summary>
        /// Marked NonSerialized, so a deserialized item has no resolver until SetResolver runs
        /// again.
        /// </summary>
        [NonSerialized]
        private IReportItemResolver _Resolver;

        public TestStepReportItem()
        {
        }

        public TestStepReportItem(TestStep _testStep, int _index)
        {
            TestStep = _testStep;
            Index = _index;
        }

        public virtual void SetResolver(IReportItemResolver _resolver)
        {
            _Resolver = _resolver;
        }

        public virtual TestStep TestStep { get; set; }

        /// <summary>
        /// Position of the step in the test case (1-based).
        /// </summary>
        public virtual int Index { get; set; }

        /// <summary>
        /// Id, Name and the text properties read TestStep directly, so they throw if the item was
        /// built with the parameterless constructor and TestStep was never set.
        /// </summary>
        public virtual int Id
        {
            get { return TestStep.Id; }
        }

        public virtual string Name
        {
            get { return TestStep.Name; }
        }

        /// <summary>
        /// Display name of the step type.
        /// </summary>
        public virtual string StepType
        {
            get { return _Resolver != null ? _Resolver.GetTestStepTypeName(TestStep.StepType) : TestStep.StepType.ToString(); }
        }

        /// <summary>
        /// The Property attribute names DescriptionPlainText as the plain-text form of this text.
        /// </summary>
        [Property(PropertyType = AquaElementPropertyType.Text, PlainTextProperty = nameof(DescriptionPlainText))]
        public virtual string Description
        {
            get { return TestStep.Description; }
        }

        public virtual string DescriptionPlainText
        {
            get { return TestStep.DescriptionPlainText; }
        }

        [Property(PropertyType = AquaElementPropertyType.Text, PlainTextProperty = nameof(ExpectedResultsPlainText))]
        public virtual string ExpectedResults
        {
            get { return TestStep.ExpectedResults; }
        }

        public virtual string ExpectedResultsPlainText
        {
            get { return TestStep.ExpectedResultsPlainText; }
        }
    }
}
