// The areas share statics (IDE services, licensing settings) and close each other's message boxes: run one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
