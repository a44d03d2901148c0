using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using App;
using App.WebService;
using ExtractCore.Utility;
using Xunit;

namespace Tests.Processing
{
    /// <summary>Dictionary redaction of record text (MultiWordTextRedactor, Redacter.GetRedactions).</summary>
    public class RedactionTests
    {
        public RedactionTests()
        {
            // Redactions record the signed-in clinical user, which the clinical subprocess fills in at start.
            if (TripThread.OrgDetails.CurrentUser == null)
            {
                typeof(OrganizationDetails).GetProperty("CurrentUser").SetValue(TripThread.OrgDetails, new global::ExtractCore.Patient.Extract.UserExtract());
            }
        }

        private static RedactionDictionary FreeText(string name, RedactionDictionaryCategory category, params string[] words)
        {
            var dictionary = new RedactionDictionary(name, name + ".txt", name, RedactionDictionary.RedactionDictionaryType.Freetext, category, "iREDACT_" + name.ToUpper(), "#");
            dictionary.SetContents(new HashSet<string>(words));
            return dictionary;
        }

        private static List<string> Spans(RedactableStringValue value)
        {
            return value.Redactions.OrderBy(r => r.GetStartIndex()).Select(r => value.Value.Substring(r.GetStartIndex(), r.GetEndIndex() - r.GetStartIndex())).ToList();
        }

        [Fact]
        public void FreeTextDictionaryRedactsRecordText()
        {
            var relations = FreeText("3rel", RedactionDictionaryCategory.ThirdParty, "wife", "mary smith", "smith");
            var value = new RedactableStringValue("Seen with his wife Mary Smith. Blacksmith SMITH called about chest pain.");

            var redactor = new MultiWordTextRedactor();
            redactor.Redact(new[] { relations }, value, null);

            Assert.Equal(new[] { "wife", "Mary Smith", "SMITH" }, Spans(value));
            Assert.All(value.Redactions, r => Assert.Same(relations, r.Dictionary));
            Assert.Empty(redactor.MissedRedactions);
        }

        [Fact]
        public void RedactionRules()
        {
            // A term seen only inside a longer word is reported as missed, not redacted.
            var clinical = FreeText("sens", RedactionDictionaryCategory.Sensitive, "cardio");
            var value = new RedactableStringValue("Referred to cardiology");
            var redactor = new MultiWordTextRedactor();
            redactor.Redact(new[] { clinical }, value, null);
            Assert.Empty(value.Redactions);
            Assert.Equal(new[] { "cardio" }, redactor.MissedRedactions);

            // A value that is not included is not scanned.
            var excluded = new RedactableStringValue("cardio") { Included = false };
            redactor.Redact(new[] { clinical }, excluded, null);
            Assert.Empty(excluded.Redactions);

            // Names dictionaries are skipped when asked to.
            var names = FreeText("name", RedactionDictionaryCategory.Names, "smith");
            var named = new RedactableStringValue("Mr Smith cardio");
            redactor.Redact(new[] { names, clinical }, named, null, true);
            Assert.Equal(new[] { "cardio" }, Spans(named));
        }

        [Fact]
        public void FreeTextWordsDifferingOnlyByCaseAreKeptOnce()
        {
            var practice = FreeText("prac", RedactionDictionaryCategory.PracticeDictionary, "Smith", "SMITH", "wife");

            Assert.Equal(2, practice.Contents.Count);
        }

        [Fact]
        public void RedacterFindsSpansOfRequestedCategoriesInFoundOrder()
        {
            var redacter = new Redacter();
            redacter.RedactionDictionaries = new Dictionary<string, RedactionDictionary>
            {
                { "names", FreeText("name", RedactionDictionaryCategory.Names, "jones") },
                { "3rel", FreeText("3rel", RedactionDictionaryCategory.ThirdParty, "husband", "brother") },
            };

            List<RedactionResult> found = redacter.GetRedactions("Jones came with her brother and husband",
                new HashSet<RedactionDictionaryCategory> { RedactionDictionaryCategory.ThirdParty });

            Assert.Equal(new[] { 32, 20 }, found.Select(r => r.StartIndex));
            Assert.Equal(new[] { 39, 27 }, found.Select(r => r.EndIndex));
            Assert.All(found, r => Assert.Equal(RedactionDictionaryCategory.ThirdParty, r.Dictionary.Category));
        }

        [Fact]
        public void PracticeWordListSkipsBlankLinesAndKeepsWordsThatReadAsDates()
        {
            var service = (IPractice)Tests.WebService.DemoPracticeServiceTests.NewDemoService();
            service.UpdatePracticeData("28824", "Redaction", "01/12/2026 09:00:00\r\nSMITH\r\n\r\n01/02/2020\r\nJONES\r\n");

            // The constructor reads the practice settings (Config, which needs WPF); set the client it would make.
            var dictionary = (PracticeDictionary)FormatterServices.GetUninitializedObject(typeof(PracticeDictionary));
            typeof(RequestDictionary).GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, new Dictionary<string, RequestDictionaryEntry>());
            typeof(PracticeDictionary).GetField("iClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, service);
            typeof(PracticeDictionary).GetField("iPracticeId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, "28824");

            dictionary.GetDictionary(out Dictionary<string, RequestDictionaryEntry> entries);

            // A blank word would match at zero length and the redaction lookup would never end.
            Assert.Equal(new[] { "SMITH", "01/02/2020", "JONES" }, entries.Keys);
        }

        [Fact]
        public void ResetBeforeAnyDownloadClearsTheServerList()
        {
            var service = (IPractice)Tests.WebService.DemoPracticeServiceTests.NewDemoService();
            service.UpdatePracticeData("28824", "Redaction", "01/12/2026 09:00:00\nSMITH");

            var dictionary = (PracticeDictionary)FormatterServices.GetUninitializedObject(typeof(PracticeDictionary));
            typeof(RequestDictionary).GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, new Dictionary<string, RequestDictionaryEntry>());
            typeof(PracticeDictionary).GetField("iClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, service);
            typeof(PracticeDictionary).GetField("iPracticeId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, "28824");

            Assert.True(dictionary.ResetDictionary().IsSuccess());
            Assert.DoesNotContain("SMITH", service.GetPracticeData("28824", "Redaction"));
        }

        [Fact]
        public void AddingAWordWhileTheServerCannotBeReadLeavesItsListAlone()
        {
            var service = (IPractice)Tests.WebService.DemoPracticeServiceTests.NewDemoService();
            service.UpdatePracticeData("28824", "Redaction", "01/12/2026 09:00:00\nSMITH");

            var dictionary = (PracticeDictionary)FormatterServices.GetUninitializedObject(typeof(PracticeDictionary));
            typeof(RequestDictionary).GetField("_entries", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, new Dictionary<string, RequestDictionaryEntry>());
            typeof(PracticeDictionary).GetField("iClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, new UnreadablePractice(service).GetTransparentProxy());
            typeof(PracticeDictionary).GetField("iPracticeId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, "28824");

            Assert.False(dictionary.AddWord("Jones").IsSuccess());
            Assert.Equal("01/12/2026 09:00:00\nSMITH", service.GetPracticeData("28824", "Redaction"));
        }

        /// <summary>The practice service with its endpoint unreachable when read from.</summary>
        private class UnreadablePractice : RealProxy
        {
            private readonly IPractice iService;

            public UnreadablePractice(IPractice service) : base(typeof(IPractice))
            {
                iService = service;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "GetPracticeData")
                {
                    return new ReturnMessage(new EndpointNotFoundException("No endpoint"), call);
                }
                return new ReturnMessage(call.MethodBase.Invoke(iService, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
