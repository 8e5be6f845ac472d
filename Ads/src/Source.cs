/*
 * Keeps a fixed static list of app ads and picks one at random. Before picking, it drops any ad
 * whose Url equals the running Android app's package name, so an app never advertises itself.
 */
namespace Ads
{
	using System;
	using System.Collections.Generic;

	public class Source
	{
        /// <summary>
        /// This is a shared, mutable static list that GetRndAd reads on every call, so entries
        /// added or removed at runtime change what can be picked.
        /// </summary>
        public static List<Ad> AdsTryApps = new List<Ad>() {
            new Ad {  Name = "Sylalio", ImageName = "TrySylalio.png", Url = "com.g.Sylalio"},
            new Ad {  Name = "Mag33", ImageName = "TryMag33.png", Url = "com.g.Mag33"},
            new Ad {  Name = "Magic Lighting Remote", ImageName = "TryMagicLightingRemote.png", Url = "com.g.MagicLightingRemote"},
            new Ad {  Name = "Camera Puzzle", ImageName = "TryCameraPuzzle.png", Url = "com.g.PuzzleX"},
            new Ad {  Name = "Electra AC Remote", ImageName = "TryElectraAcRemote.png", Url = "com.ElectraACRemote.Android"},
            new Ad {  Name = "Light Comm", ImageName = "TryLightComm.png", Url = "com.g.LightComm"},
            new Ad {  Name = "Philips TV(2015-) Simple Remote", ImageName = "TryPhilipsTvRemote.png", Url = "com.g.PhilipsTvRemote"},
            new Ad {  Name = "Philips TV(2015-)IR Simple Remote", ImageName = "TryPhilipsTvSimpleIrRemote.png", Url = "com.g.PhilipsTvRemoteIR"},
            new Ad {  Name = "HUZaround", ImageName = "TryHUZaround.png", Url = "com.g.HUZaround"},
            new Ad {  Name = "Kodi Simple Remote", ImageName = "TryKodiSimpleRemote.png", Url = "com.g.KodiSimpleRemote"},
            new Ad {  Name = "Creative Scribble", ImageName = "TryCreativeScribble.png", Url = "com.g.CreativeScribble"},
            new Ad {  Name = "SAMSUNG TV(2015-)WiFi Simple Remote", ImageName = "TrySamsungTvSimpleWifiRemote.png", Url = "com.g.SamsungTvRemote"},
            new Ad {  Name = "SAMSUNG TV(2015-)IR Simple Remote", ImageName = "TrySamsungTvSimpleIrRemote.png", Url = "com.g.PhilipsTvRemoteIR"},
            new Ad {  Name = "SAMSUNG TV(2015-)IR Like Remote", ImageName = "TrySamsungTvLikeRemoteIR.png", Url = "com.g.SamsungTvLikeRemoteIR"}
        };

        public static Ad GetRndAd()
        {
            // The Url is compared with a package name. More than one entry may match and be
            // dropped, and if every entry matched, the list would be empty.
            var filteredAds = AdsTryApps.FindAll(ad => ad.Url != Android.App.Application.Context.PackageName);
            var rnd = new Random();
            // Next(n) returns 0 to n-1, so with 13 remaining ads the index is 0 to 12. An empty
            // list would make this indexing throw.
            return filteredAds[rnd.Next(filteredAds.Count)];
        }
	}
}
