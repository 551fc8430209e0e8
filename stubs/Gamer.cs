// Stand-in for XNA's signed-in profiles (Microsoft.Xna.Framework.GamerServices): Guide.ShowSignIn signs
// a local profile in on a controller; there is no online service behind it.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        public static List<SignedInGamer> SignedInGamers { get; } = new List<SignedInGamer>();
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
    }

    public class GamerPrivileges
    {
        //A local profile may buy content; the marketplace stand-in still sells nothing
        public bool AllowPurchaseContent { get { return true; } }
    }

    //The platform component the game registers: here it attaches and updates the virtual controller
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            VirtualController.Attach();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            VirtualController.Update(Input.Keyboard.GetState());
            base.Update(gameTime);
        }
    }
}
