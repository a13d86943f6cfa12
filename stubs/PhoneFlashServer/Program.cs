// Stand-in for the PhoneFlash WordPress site, which can't be had here: see Site.cs.
using System;
using System.IO;

new PhoneFlashServer.Site(Path.Combine(AppContext.BaseDirectory, "data")).Build(args).Run();
