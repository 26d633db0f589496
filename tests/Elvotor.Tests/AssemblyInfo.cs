// Forms keeps its Application, DependencyService and platform in statics: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
