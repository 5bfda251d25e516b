// The tests run one at a time: several set process-wide networking state (WebRequest.DefaultWebProxy,
// the connection limit), and the child programs share one X display.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
