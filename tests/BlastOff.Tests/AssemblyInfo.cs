using Xunit;

// Tests share one MonoGame window and GraphicsDevice at a time: run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
