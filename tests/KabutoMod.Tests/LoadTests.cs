using RoR2;
using Xunit;

namespace KabutoMod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void RunStartsAsTheSurvivor()
        {
            var play = new Play().Ready();
            Assert.Equal("QuaneniaKabutoBody", BodyCatalog.GetBodyName(play.kabuto.bodyIndex));
        }
    }
}
