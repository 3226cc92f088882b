using Xunit;
public class CommonTests { [Fact] public void Smoke() { Assert.True(Lantadex.Common.Logic.IsIn("a", "b", "a")); } }
