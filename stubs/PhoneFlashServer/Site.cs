// Stand-in for the PhoneFlash WordPress site: sign-in (the JWT plugin's token route), the user's
// credits and flash counts, and the firmware files of the media library. Users and passwords
// come from data/users.json and the files from data/media; tokens, credits and counts live in
// memory while it runs. Every user starts with 0 credits: the site's billing is not rebuilt, and
// only GiveCredits, called in-process by a test, gives any.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PhoneFlashServer
{
    public class Site
    {
        private class Account
        {
            public int Credits;
            public int FlashCount;
        }

        public record LoginRequest(string username, string password);
        public record FlashRequest(string transaction_id, string device_id);

        private readonly string _mediaDir;
        private readonly Dictionary<string, string> _passwords;
        private readonly Dictionary<string, Account> _accounts = new();
        private readonly Dictionary<string, string> _tokens = new();
        private readonly HashSet<string> _countedTransactions = new();
        private int _totalFlash;
        private readonly object _lock = new();

        public Site(string dataDir)
        {
            _mediaDir = Path.Combine(dataDir, "media");
            _passwords = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dataDir, "users.json")));
            foreach (string username in _passwords.Keys)
                _accounts[username] = new Account();
        }

        public void GiveCredits(string username, int credits)
        {
            lock (_lock) _accounts[username].Credits += credits;
        }

        public WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            app.MapPost("/wp-json/jwt-auth/v1/token", (LoginRequest login) => Login(login));
            app.MapGet("/wp-json/phoneflash/v1/me", (HttpRequest request) => Me(request));
            app.MapPost("/wp-json/phoneflash/v1/flash-success", (HttpRequest request, FlashRequest flash) => FlashSuccess(request, flash));
            app.MapGet("/wp-json/phoneflash/v1/summary", () => Results.Json(new { success = true, total_flash = _totalFlash }));
            app.MapGet("/wp-json/wp/v2/media", (HttpRequest request, string search, int per_page) => Media(request, search, per_page));
            app.MapGet("/wp-content/uploads/{name}", (string name) => Upload(name));
            return app;
        }

        private IResult Login(LoginRequest login)
        {
            if (string.IsNullOrEmpty(login.username))
                return Results.Json(new { code = "empty_username", message = "The username field is empty." }, statusCode: 403);
            if (!_passwords.TryGetValue(login.username, out string password) || password != login.password)
                return Results.Json(new { code = "invalid_credentials", message = "The username or password you entered is incorrect." }, statusCode: 403);

            // Here a token is a random hex string that stays valid until the process stops; the
            // JWT plugin issues signed tokens that expire.
            string token = Guid.NewGuid().ToString("N");
            lock (_lock) _tokens[token] = login.username;
            // Only the token comes back; the JWT plugin's reply also carries the user's email,
            // nicename and display name.
            return Results.Json(new { token });
        }

        private Account FindAccount(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ") ? header.Substring("Bearer ".Length) : "";
            lock (_lock) return _tokens.TryGetValue(token, out string username) ? _accounts[username] : null;
        }

        private static IResult ExpiredToken() =>
            Results.Json(new { code = "jwt_auth_invalid_token", message = "Expired token" }, statusCode: 403);

        private IResult Me(HttpRequest request)
        {
            Account account = FindAccount(request);
            if (account == null)
                return ExpiredToken();
            lock (_lock) return Results.Json(new { success = true, flash_count = account.FlashCount, credits = account.Credits });
        }

        /// <summary>
        /// Takes one credit and counts one flash; a transaction already counted is not counted again.
        /// </summary>
        private IResult FlashSuccess(HttpRequest request, FlashRequest flash)
        {
            Account account = FindAccount(request);
            if (account == null)
                return ExpiredToken();
            lock (_lock)
            {
                if (!_countedTransactions.Contains(flash.transaction_id))
                {
                    if (account.Credits <= 0)
                        return Results.Json(new { success = false, message = "No credits left", flash_count = account.FlashCount, credits = account.Credits });
                    account.Credits--;
                    account.FlashCount++;
                    _totalFlash++;
                    _countedTransactions.Add(flash.transaction_id);
                }
                return Results.Json(new { success = true, flash_count = account.FlashCount, credits = account.Credits });
            }
        }

        /// <summary>
        /// The files whose name holds the search text, newest first.
        /// </summary>
        private IResult Media(HttpRequest request, string search, int per_page)
        {
            // Ids here are list positions counted from 1, not the attachment ids WordPress gives,
            // and the search looks only at file names, where WordPress searches the post text.
            var items = new DirectoryInfo(_mediaDir).GetFiles()
                .Where(f => f.Name.Contains(search ?? "", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Take(per_page)
                .Select((f, index) => new
                {
                    id = index + 1,
                    title = new { rendered = Path.GetFileNameWithoutExtension(f.Name) },
                    source_url = $"{request.Scheme}://{request.Host}/wp-content/uploads/{Uri.EscapeDataString(f.Name)}"
                });
            return Results.Json(items);
        }

        private IResult Upload(string name)
        {
            string path = Path.Combine(_mediaDir, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
        }
    }
}
