// Stand-in for the AccountRight server that the SDK's services talk to: each company file is one JSON file
// in the folder named by the configuration's ApiBaseUrl (a local path or file: URI).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Contracts.Version2;
using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MYOB.AccountRight.SDK.Services
{
    internal class CompanyFileData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<AccountRegister> AccountRegisters { get; set; } = new List<AccountRegister>();
        public List<LinkedAccount> LinkedAccounts { get; set; } = new List<LinkedAccount>();
        public List<TaxCode> TaxCodes { get; set; } = new List<TaxCode>();
        public List<GeneralJournal> GeneralJournals { get; set; } = new List<GeneralJournal>();
        public List<JournalTransaction> JournalTransactions { get; set; } = new List<JournalTransaction>();
    }

    internal static class CompanyFileStore
    {
        private static readonly object Gate = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, Converters = { new StringEnumConverter() } };

        private static string Folder(IApiConfiguration config)
        {
            string url = config.ApiBaseUrl;
            // Any http or https base URL fails here with a WebException, where the SDK would send
            // its requests to that server.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                throw new WebException("No AccountRight server can be reached at " + url + "; the stand-in SDK reads company files from a local folder.");
            return uri != null ? uri.LocalPath : url;
        }

        private static CompanyFileData Read(string path) => JsonConvert.DeserializeObject<CompanyFileData>(File.ReadAllText(path), Settings);

        private static IEnumerable<KeyValuePair<string, CompanyFileData>> All(IApiConfiguration config) =>
            Directory.GetFiles(Folder(config), "*.json").OrderBy(p => p, StringComparer.Ordinal).Select(p => new KeyValuePair<string, CompanyFileData>(p, Read(p)));

        private static KeyValuePair<string, CompanyFileData> Find(IApiConfiguration config, CompanyFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            var found = All(config).FirstOrDefault(f => f.Value.Id == file.Id);
            return found.Key != null ? found : throw new FileNotFoundException("Company file " + file.Id + " is not in " + Folder(config));
        }

        internal static CompanyFile[] List(IApiConfiguration config)
        {
            lock (Gate) return All(config).Select(f => new CompanyFile { Id = f.Value.Id, Name = f.Value.Name }).ToArray();
        }

        internal static PagedCollection<T> Range<T>(IApiConfiguration config, CompanyFile file, string query, CancellationToken? cancellationToken, Func<CompanyFileData, List<T>> set)
        {
            cancellationToken?.ThrowIfCancellationRequested();
            List<T> items;
            lock (Gate) items = set(Find(config, file).Value);
            return ODataQuery.Apply(items, query);
        }

        internal static void Change(IApiConfiguration config, CompanyFile file, Action<CompanyFileData> change)
        {
            lock (Gate)
            {
                var found = Find(config, file);
                change(found.Value);
                File.WriteAllText(found.Key, JsonConvert.SerializeObject(found.Value, Settings));
            }
        }
    }
}
