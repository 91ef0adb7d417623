/*
 * Cheat view whose public methods send cheat commands through one shared ServerCommand and return
 * silently while a call is already pending. It also offers debug actions: nav mesh display,
 * control pool switch, fps display, purchase verification tests and a forced crash. Some cheats
 * also update local user state at once, without waiting for the server's reply.
 */
namespace Bellanor
{
	using UnityEngine;
	using System;

	public class ViewCheats : View
	{
        /// <summary>
        /// Shared by AddGold, AddGems, AddPackage and ExecuteCheat. Its isInCall check means a
        /// request made while another is pending is dropped, not queued.
        /// </summary>
        private ServerCommand _command = new ServerCommand();

        protected override void OnViewInit()
        {
        }

        protected override void OnViewShutdown()
        {
        }

        protected override void OnViewShow()
        {
        }

        protected override void OnViewHide()
        {
        }

        public void AddGold(int quantity)
        {
            if (_command.isInCall == true) return;

            // The quantity is built into the command text; for example, 500 gives give(gold,500).
            _command.Send(
                "command", "CheatCommand",
                "cheatCommand", "give(gold," + quantity + ")"
            );
        }
        
		public void AddGems(int quantity)
		{
			if (_command.isInCall == true) return;

            // The local flag is set before sending, whatever the server then answers.
            Game.instance.user.HasBoughtGems.Set(true);

            _command.Send(
                "command", "CheatCommand",
                "cheatCommand", "give(gems," + quantity + ")"
			);

            // Only a quantity of exactly 3000 also consumes the offer0 package locally.
            if (quantity == 3000)
            {
                Game.instance.user.OnConsumePackage("offer0");
            }
		}

        public void AddPackage(string name)
        {
            if (_command.isInCall == true) return;

            _command.Send(
                "command", "CheatCommand",
                "cheatCommand", "give(" + name + ",1)"
            );

            // After sending, if name is a starter package with a nonzero flag, that flag is also
            // set on the local user; any other name is only sent.
            if (Game.instance.data.starterPackages.ContainsKey(name))
            {
                var package = Game.instance.data.starterPackages[name];
                if (package.flag != 0)
                {
                    Game.instance.user.Flags.SetFlag(package.flag);
                }
            }
        }

        public void ExecuteCheat(string cheat)
        {
            if (_command.isInCall == true) return;

            _command.Send(
				"command", "CheatCommand",
                "cheatCommand", cheat
            );
        }

        public void CloseWindow()
        {
            Game.instance.views.ViewDispose(this);
        }

        public void ShowNavMesh()
        {
            // The workshop layout takes priority; the tavern is checked only when no workshop
            // layout exists, and with neither, nothing happens.
            var shopLayout = Game.instance.views.GetLayout<LayoutWorkshop>();
            if (shopLayout != null)
            {
                shopLayout.ViewShop.ActionShowNavMesh();
            }
            else
            {
                var tavernLayout = Game.instance.views.GetLayout<LayoutTavern>();
                if (tavernLayout != null)
                {
                    tavernLayout.Tavern.ActionShowNavMesh();
                }
            }
        }

		public void ToggleControlsPool()
		{
			// Flips a static switch, so it affects every Control.
			Control.ControlPoolEnabled = !Control.ControlPoolEnabled;
        }

        public void ShowHideFps()
        {
            Bootstrap.instance.ToggleDebugDisplayString();
		}

		/// <summary>
		/// Sends fixed sample purchase data with a null payload. It uses its own ServerCommand, so
		/// the shared isInCall check does not apply.
		/// </summary>
		public void TestGooglePlayPurchaseVerification()
		{
			string json = "{\"orderId\":\"12999763169054705758.1323504832724961\",\"packageName\":\"com.bellanor.shopheroes\",\"productId\":\"offer1\",\"purchaseTime\":1433619214182,\"purchaseState\":0,\"purchaseToken\":\"gmbpnahojbkfakmojmhpdcle.AO-J1OwXVWHcLh3mfwENEbCQmfiR9EMwhBuyjz-sOB4w0Yf5blKjVd-FBOc8jI4dk8aoVzoEHThSJa9z6kU7QdPaN6Q4_5aDtTeXmi8SMrmNIannP74TOckvS6c7o5jmgPjbM5LFxAm8\"}";
			string signature = "KfQQvvSdcf+gRz9Kg6tAY7c0+jOSDhZaZhrMtxY/1V45i1kiszmyuZVd/lJ8QF/kvyxR/Sy6qeBK3JfPiakADkvGrH1PBeNlSXsCnKZ4PRG8Gf/DZ+EXvFx3mj0YydGPPYj2pX6v09p2pFY2/JGk5eSqR42n2YjGrBnArVyXI/Io3c60mmGL1MvHzeHqcoEPylpC6vjWWPpM1swBlhPAfbtwAIz51kZ/RRJ9FxyH/2No0s+gPfixBWfd9DeSpEli1TAFkW/wAkkjbuZ5BTUu8/pQXE7w4KICOVh2vt50U9BKNeg+HuruJGm33sJpIdALSODXwcNp2VvM0nNbuJJCYw==";
			ServerCommand cloudCommand = new ServerCommand();
			cloudCommand.Send(
				"command",			"VerifyGooglePlayReceipt",
                "json",     		json,
                "signature",        signature,
                "payload",          null);
		}

        /// <summary>
        /// Sends a fixed sample receipt through a fresh ServerCommand, so the shared isInCall check
        /// does not apply here either.
        /// </summary>
        public void TestITunesPurchaseVerification()
        {
            string receipt = "ewoJInNpZ25hdHVyZSIgPSAiQXF1L0R0aUc4bE42YnBpOWdaZTVOQzJxbXFWeGYrRF\nVXaTdCNGxlZEVDN1c2cWVkYkhyUjRWaWFuaXFOSTZ1K2QxMDNhMHNMMzV3clMvK3pZZnNjNHEyd3hkOGpXUWtxbnh3NXhYSy9lWjlqWnhUNzc1SjZnSE1rc00xZVA1TlUwVFBkRGVWVlhHSThVZWdlTmJuY0J3ZEtzWjlsSXRjZGZnZ01BMUQ3V3Z4S0FBQURWekNDQTFNd2dnSTdvQU1DQVFJQ0NCdXA0K1BBaG0vTE1BMEdDU3FHU0liM0RRRUJCUVVBTUg4eEN6QUpCZ05WQkFZVEFsVlRNUk13RVFZRFZRUUtEQXBCY0hCc1pTQkpibU11TVNZd0pBWURWUVFMREIxQmNIQnNaU0JEWlhKMGFXWnBZMkYwYVc5dUlFRjFkR2h2Y21sMGVURXpNREVHQTFVRUF3d3FRWEJ3YkdVZ2FWUjFibVZ6SUZOMGIzSmxJRU5sY25ScFptbGpZWFJwYjI0Z1FYVjBhRzl5YVhSNU1CNFhEVEUwTURZd056QXdNREl5TVZvWERURTJNRFV4T0RFNE16RXpNRm93WkRFak1DRUdBMVVFQXd3YVVIVnlZMmhoYzJWU1pXTmxhWEIwUTJWeWRHbG1hV05oZEdVeEd6QVpCZ05WQkFzTUVrRndjR3hsSUdsVWRXNWxjeUJUZEc5eVpURVRNQkVHQTFVRUNnd0tRWEJ3YkdVZ1NXNWpMakVMTUFrR0ExVUVCaE1DVlZNd2daOHdEUVlKS29aSWh2Y05BUUVCQlFBRGdZMEFNSUdKQW9HQkFNbVRFdUxnamltTHdSSnh5MW9FZjBlc1VORFZFSWU2d0Rzbm5hbDE0aE5CdDF2MTk1WDZuOTNZTzdnaTNvclBTdXg5RDU1NFNrTXArU2F5Zzg0bFRjMzYyVXRtWUxwV25iMzRucXlHeDlLQlZUeTVPR1Y0bGpFMU93QytvVG5STStRTFJDbWVOeE1iUFpoUzQ3VCtlWnRERWhWQjl1c2szK0pNMkNvZ2Z3bzdBZ01CQUFHamNqQndNQjBHQTFVZERnUVdCQlNKYUVlTnVxOURmNlpmTjY4RmUrSTJ1MjJzc0RBTUJnTlZIUk1CQWY4RUFqQUFNQjhHQTFVZEl3UVlNQmFBRkRZZDZPS2RndElCR0xVeWF3N1hRd3VSV0VNNk1BNEdBMVVkRHdFQi93UUVBd0lIZ0RBUUJnb3Foa2lHOTJOa0JnVUJCQUlGQURBTkJna3Foa2lHOXcwQkFRVUZBQU9DQVFFQWVhSlYyVTUxcnhmY3FBQWU1QzIvZkVXOEtVbDRpTzRsTXV0YTdONlh6UDFwWkl6MU5ra0N0SUl3ZXlOajVVUllISytIalJLU1U5UkxndU5sMG5rZnhxT2JpTWNrd1J1ZEtTcTY5Tkluclp5Q0Q2NlI0Szc3bmI5bE1UQUJTU1lsc0t0OG9OdGxoZ1IvMWtqU1NSUWNIa3RzRGNTaVFHS01ka1NscDRBeVhmN3ZuSFBCZTR5Q3dZVjJQcFNOMDRrYm9pSjNwQmx4c0d3Vi9abEwyNk0ydWVZSEtZQ3VYaGRxRnd4VmdtNTJoM29lSk9PdC92WTRFY1FxN2VxSG02bTAzWjliN1BSellNMktHWEhEbU9Nazd2RHBlTVZsTERQU0dZejErVTNzRHhKemViU3BiYUptVDdpbXpVS2ZnZ0VZN3h4ZjRjemZIMHlqNXdOelNHVE92UT09IjsKCSJwdXJjaGFzZS1pbmZvIiA9ICJld29KSW05eWFXZHBibUZzTFhCMWNtTm9ZWE5sTFdSaGRHVXRjSE4wSWlBOUlDSXlNREUxTFRBMkxUQTRJREV4T2pFMk9qVXlJRUZ0WlhKcFkyRXZURzl6WDBGdVoyVnNaWE1pT3dvSkluVnVhWEYxWlMxcFpHVnVkR2xtYVdWeUlpQTlJQ0kxTkRBM1l6VmlORGxqWkdSaU5XRTFOR1UxTWpBMk5UazBZamRpWmpWaVpqWTJOVEl6WkRNeUlqc0tDU0p2Y21sbmFXNWhiQzEwY21GdWMyRmpkR2x2YmkxcFpDSWdQU0FpTVRBd01EQXdNREUxT0RReE56UTVNU0k3Q2draVluWnljeUlnUFNBaU1DNDVMakF3TURBd0lqc0tDU0owY21GdWMyRmpkR2x2YmkxcFpDSWdQU0FpTVRBd01EQXdNREUxT0RReE56UTVNU0k3Q2draWNYVmhiblJwZEhraUlEMGdJakVpT3dvSkltOXlhV2RwYm1Gc0xYQjFjbU5vWVhObExXUmhkR1V0YlhNaUlEMGdJakUwTXpNM09EYzBNVEl6T0RraU93b0pJblZ1YVhGMVpTMTJaVzVrYjNJdGFXUmxiblJwWm1sbGNpSWdQU0FpUTBOR1EwVTJNVEF0TlRkRlF5MDBOVE15TFVJNFFUY3RRVUpDTVRCR01UTTRRek5FSWpzS0NTSndjbTlrZFdOMExXbGtJaUE5SUNKdlptWmxjakVpT3dvSkltbDBaVzB0YVdRaUlEMGdJakV3TURFeU16SXlOVFlpT3dvSkltSnBaQ0lnUFNBaVkyOXRMbU5zYjNWa1kyRmtaUzV6YUc5d2FHVnliMlZ6SWpzS0NTSndkWEpqYUdGelpTMWtZWFJsTFcxeklpQTlJQ0l4TkRNek56ZzNOREV5TXpnNUlqc0tDU0p3ZFhKamFHRnpaUzFrWVhSbElpQTlJQ0l5TURFMUxUQTJMVEE0SURFNE9qRTJPalV5SUVWMFl5OUhUVlFpT3dvSkluQjFjbU5vWVhObExXUmhkR1V0Y0hOMElpQTlJQ0l5TURFMUxUQTJMVEE0SURFeE9qRTJPalV5SUVGdFpYSnBZMkV2VEc5elgwRnVaMlZzWlhNaU93b0pJbTl5YVdkcGJtRnNMWEIxY21Ob1lYTmxMV1JoZEdVaUlEMGdJakl3TVRVdE1EWXRNRGdnTVRnNk1UWTZOVElnUlhSakwwZE5WQ0k3Q24wPSI7CgkiZW52aXJvbm1lbnQiID0gIlNhbmRib3giOwoJInBvZCIgPSAiMTAwIjsKCSJzaWduaW5nLXN0YXR1cyIgPSAiMCI7Cn0=";
            ServerCommand command = new ServerCommand();
            command.Send(
                "command",          "VerifyITunesReceipt",
                "receipt",          receipt);
        }

        /// <summary>
        /// Calls a method on a null string, so it always throws a NullReferenceException.
        /// </summary>
        public void Crash()
        {
            string test = null;
            test.ToLower();
        }
    }
}
