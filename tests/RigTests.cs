using System;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.VRCore;

namespace fenneTo.Tests
{
    public class RigTests
    {
        public class RigScenario : TestHost
        {
            public void Boot(string root)
            {
                RigFixture.SupplyRig(root);
                Start(root, modEnabled: true, vrPlayer: true);
            }
            public void Game() { RigFixture.StartGame(); Console.WriteLine("LOC " + typeof(VRPlayer).Assembly.Location + " " + AppDomain.CurrentDomain.ShadowCopyFiles + " " + Environment.CurrentDirectory); }
        }

        [Fact]
        public void Scratch()
        {
            string root = TestHost.NewGameFolder();
            using (var host = new Isolated<RigScenario>())
            {
                host.Value.Boot(root);
                Console.WriteLine("---- menu frames");
                host.Value.RunFrames(3);
                Console.WriteLine("---- game");
                host.Value.Game();
                host.Value.RunFrames(5);
                Console.WriteLine("---- end");
            }
        }
    }
}
