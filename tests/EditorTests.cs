/*
 * Tests the configuration editor's models without a UI: the capped CO list, translation lists for
 * COs and the three parameter kinds, the duplicate-language check, and saving and opening
 * adapterconfig. The list classes wrap arrays held on configuration objects, so each test checks
 * both the wrapper and the array underneath.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using ralneDor;
using ralneDor.Interfaces;
using ralneDor.Translation.ViewModels;
using ralneDor.vellaTorKNXConfig;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The editor's models, which run without WPF.
    /// </summary>
    public class EditorTests
    {
        [Fact]
        public void ComObjectListKeepsAtMost64AndWritesBackToColist()
        {
            var config = new adapterconfig { colist = new[] { new co { objectname = "first" } } };
            // The list starts from the one CO already in colist and writes every change back into
            // that array.
            var list = new ComObjectList(config);
            var changed = new List<string>();
            ((INotifyPropertyChanged) list).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // With "first" already present, the 70 adds stop at 64 entries: "first" plus co0 to
            // co62.
            for (var i = 0; i < 70; i++)
                list.Add(new co { objectname = "co" + i });
            // The list is full, so the insert at index 0 is refused; list[0] is still "first".
            list.Insert(0, new co { objectname = "inserted" });
            Assert.Equal(64, list.Count);
            Assert.Equal(list, config.colist);
            Assert.Equal("first", list[0].objectname);
            Assert.True(list.IsMoreThanMax);
            // Crossing the limit raises a change notification for IsMoreThanMax.
            Assert.Contains("IsMoreThanMax", changed);

            // Removing "first" leaves co0 to co62, 63 entries, and colist shrinks to match.
            list.RemoveAt(0);
            Assert.Equal(63, config.colist.Length);
            Assert.Equal("co0", config.colist[0].objectname);
        }

        [Fact]
        public void ComObjectTranslationsAreAddedWithTheCosTextsAndDeleted()
        {
            var comObject = new co { objectname = "Light", objectfunction = "Switch" };
            var translations = new ComObjectTranslationList(comObject);
            // Each added translation copies the CO's current name and function and takes the
            // installed UI culture as its language.
            translations.AddTranslation();
            translations.AddTranslation();

            Assert.Equal(2, comObject.cotranslation.Length);
            var added = comObject.cotranslation[1];
            Assert.Equal(CultureInfo.InstalledUICulture.Name, added.lang);
            Assert.Equal("Light", added.objectname);
            Assert.Equal("Switch", added.objectfunction);
            Assert.Equal(2, translations.TranslationCollection.Count);

            var viewModel = (ComObjTranslationViewModel) translations.TranslationCollection[0];
            // The first row is edited before deletion, so the two rows differ and the test shows
            // that deletion removes that row and not its twin.
            viewModel.Language = "de-DE";
            viewModel.ObjectName = "Licht";
            translations.DeleteTranslation(viewModel);
            // The survivor is the very object added second.
            Assert.Same(added, comObject.cotranslation.Single());
            Assert.Single(translations.TranslationCollection);
        }

        [Fact]
        public void ParameterTranslationsAreAddedAndDeletedForEachKind()
        {
            var parameters = new IParameter[]
            {
                new ipparam { description = "Server" },
                new numberparam { description = "Count" },
                new textparam { description = "Greeting" },
            };
            foreach (var parameter in parameters)
            {
                var translations = new ParameterTranslationList(parameter);
                translations.AddTranslation();
                translations.AddTranslation();
                // A new parameter translation copies the parameter's description and the installed
                // UI language.
                var viewModel = (ParameterTranslationViewModel) translations.TranslationCollection[1];
                Assert.Equal(parameter.description, viewModel.Description);
                Assert.Equal(CultureInfo.InstalledUICulture.Name, viewModel.Language);

                viewModel.Language = "fr-FR";
                // Deleting the first row leaves only the one just set to fr-FR.
                translations.DeleteTranslation(translations.TranslationCollection[0]);
                Assert.Equal("fr-FR", translations.TranslationCollection.Cast<ParameterTranslationViewModel>().Single().Language);
                // A fresh list over the same parameter also sees one translation, so the deletion
                // is stored on the parameter itself.
                Assert.Single(new ParameterTranslationList(parameter).TranslationCollection);
            }
        }

        [Fact]
        public void ALanguageUsedTwiceIsFound()
        {
            var provider = new LanguagesProvider();
            var rows = new ObservableCollection<ITranslationViewModel>
            {
                new ComObjTranslationViewModel(new cotranslation { lang = "de-DE" }),
                new ParameterTranslationViewModel(new ipparamtrans { lang = "fr-FR" }),
            };
            // An empty collection and rows with distinct languages are not duplicates, even across
            // both row kinds.
            Assert.False(provider.IsLanguageDuplicated(new ObservableCollection<ITranslationViewModel>()));
            Assert.False(provider.IsLanguageDuplicated(rows));
            // A second de-DE row makes the check true.
            rows.Add(new ComObjTranslationViewModel(new cotranslation { lang = "de-DE" }));
            Assert.True(provider.IsLanguageDuplicated(rows));
        }

        [Fact]
        public void SaveAndOpenKeepTheConfiguration()
        {
            // The configuration covers each parameter kind, translated and untranslated COs and
            // the visibility flags, so the round trip checks all of them.
            adapterconfig.Current = new adapterconfig
            {
                colist = new[]
                {
                    new co
                    {
                        objectname = "Light", objectfunction = "Switch", dpt = "1.001",
                        cotranslation = new[] { new cotranslation { lang = "de-DE", objectname = "Licht", objectfunction = "Schalten" } }
                    },
                    new co { objectname = "Temperature", dpt = "9.001" },
                },
                parameterlist = new parameterlist
                {
                    ipparameters = new[] { new ipparam { number = "0", @default = "0.0.0.0", description = "Server",
                        ipparamtrans = new[] { new ipparamtrans { lang = "de-DE", description = "Server" } } } },
                    numberparameters = new[] { new numberparam { number = "0", @default = "3", description = "Count" } },
                    textparameters = new[] { new textparam { number = "0", @default = "", description = "Greeting",
                        textparamtrans = new[] { new textparamtrans { lang = "fr-FR", description = "Salut" } } } },
                    VisibleIpAddressParameters = "1",
                    VisibleNumberParameters = "1",
                    VisibleTextParameters = "1",
                }
            };
            // GetTempFileName creates an empty file, which Save overwrites.
            var file = Path.GetTempFileName();
            adapterconfig.Save(file);
            // Clearing Current before Open shows that Open itself sets Current.
            adapterconfig.Current = null;
            var opened = adapterconfig.Open(file);
            File.Delete(file);

            Assert.Same(opened, adapterconfig.Current);
            Assert.Equal(new[] { "1.001", "9.001" }, opened.colist.Select(c => c.dpt));
            Assert.Equal("Schalten", opened.colist[0].cotranslation.Single().objectfunction);
            // A CO saved without translations reads back as null, not as an empty array.
            Assert.Null(opened.colist[1].cotranslation);
            var parameters = opened.parameterlist;
            Assert.Equal("0.0.0.0", parameters.ipparameters.Single().@default);
            Assert.Equal("de-DE", parameters.ipparameters.Single().ipparamtrans.Single().lang);
            Assert.Equal("3", parameters.numberparameters.Single().@default);
            Assert.Equal("Salut", parameters.textparameters.Single().textparamtrans.Single().description);
            Assert.Equal("1", parameters.VisibleTextParameters);
        }
    }
}
