/*
 * Implements math channels whose samples are computed from an NCalc expression over other
 * channels. Internally, expressions hold placeholders such as [C<7>], [P<3>] or [M<2>].
 * GenerateDisplayExpression swaps each placeholder for a bracketed label and records the
 * placeholder list. GenerateInternalExpression swaps them back by position, so it depends on the
 * list from a prior display pass and on an unchanged bracket count. CalculateSeries binds each
 * channel placeholder to a source channel, resamples it onto the given time axis and evaluates the
 * expression at every point.
 */
using NCalc;
using System;
using System.Linq;
using System.Windows;
using Pritatia.Efi.Datalog.Charts.Preferences;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Pritatia.Efi.Database.User;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels {
    /// <summary>
    /// A typed reference inside an expression. ToString gives the internal text form that
    /// GenerateDisplayExpression parses back.
    /// </summary>
    public class MathExpressionPlaceholder {

        public MathExpressionPlaceholderType PlaceholderType {
            get;
            set;
        }

        public long Id {
            get;
            set;
        }

        public MathExpressionPlaceholder(MathExpressionPlaceholderType type, long id) {
            this.PlaceholderType = type;
            this.Id = id;
        }

        /// <summary>
        /// The id is the channel number alone, as the expression parsers and the channel lookup
        /// read it. For example, product 2 and channel 7 give 7.
        /// </summary>
        public MathExpressionPlaceholder(ChannelIdentifier chId) {
            PlaceholderType = MathExpressionPlaceholderType.Channel;
            Id = chId.Channel;
        }

        /// <summary>
        /// A type other than the three listed produces an empty string.
        /// </summary>
        public override string ToString() {
            string sString = string.Empty;

            if (this.PlaceholderType == MathExpressionPlaceholderType.Channel) {
                sString = string.Format("[C<{0}>]", Id);
            } else if (this.PlaceholderType == MathExpressionPlaceholderType.Parameter) {
                sString = string.Format("[P<{0}>]", Id);
            } else if (this.PlaceholderType == MathExpressionPlaceholderType.MathChannel) {
                sString = string.Format("[M<{0}>]", Id);
            }
            return sString;
        }
    }

    public class ScalarMathChannel : ScalarChannel {

        /// <summary>
        /// The internal form holds placeholders, and the display form holds labels. _placeholders
        /// keeps one entry per bracket pair, in the same order as the brackets appear in the
        /// display string.
        /// </summary>
        protected string _internalExpressionString;
        protected string _displayExpressionString;
        List<MathExpressionPlaceholder> _placeholders;

        /// <summary>
        /// Id is fixed at 0. Only the expression and label come from the record, and a null
        /// expression becomes empty, which CalculateSeries rejects. prefService is not used here.
        /// </summary>
        public ScalarMathChannel(MathChannelSource parent, MathChannel dbMathChannel, Pritatia.Efi.Datalog.Charts.Preferences.ICollectionPreferences prefService)
            : base(0, parent, null) {
            this.Id = 0;
            this._internalExpressionString = (dbMathChannel.Expression ?? string.Empty);
            this._label = dbMathChannel.Label;
            this._placeholders = new List<MathExpressionPlaceholder>();
        }

        /// <summary>
        /// Assigning this does not refresh the display form or the placeholder list.
        /// </summary>
        public string InternalExpressionString {
            get { return _internalExpressionString; }
            set {
                _internalExpressionString = value;
            }
        }
        public string DisplayExpressionString {
            get { return _displayExpressionString; }
            set {
                _displayExpressionString = value;
                RaisePropChanged("DisplayExpressionString");
            }
        }

        /// <summary>
        /// The index counts placeholders, not characters. It must stay in step with the bracket
        /// pairs in the display string.
        /// </summary>
        public void InsertPlaceholder(MathExpressionPlaceholder placeholder, int insertIndex) {
            _placeholders.Insert(insertIndex, placeholder);
        }

        public void RemovePlaceholder(int removeIndex) {
            _placeholders.RemoveAt(removeIndex);
        }

        /// <summary>
        /// Removes from the highest index down, so earlier removals do not shift later ones. For
        /// example, {1,3} removes 3 and then 1. The caller's array is sorted in place.
        /// </summary>
        public void RemoveManyPlaceholders(int[] removeIndexes) {
            if (removeIndexes.Length > 0) {
                Array.Sort(removeIndexes);
                Array.Reverse(removeIndexes);

                foreach (int ind in removeIndexes) {
                    _placeholders.RemoveAt(ind);
                }

            }
        }
        public static bool ValidateExpression(string expression) {
            NCalc.Expression validator = new NCalc.Expression(expression);
            return validator.HasErrors();
        }
        public override string ToString() {
            return "Math-Ch, lbl=" + _label + ", Intrnl Expr=" + _internalExpressionString;
        }
        /// <summary>
        /// Finds each bracket pair, reads the type letter after '[' and the number between '&lt;'
        /// and '&gt;', and replaces the whole placeholder. After each replacement, i is shifted by
        /// the change in length so scanning resumes just past the new text. Example:
        /// "[C&lt;7&gt;]*2" with channel 7 labelled RPM becomes "[RPM]*2"; diff is -1, so i moves
        /// from 5 to 4 and then to 5 at '*'. Malformed placeholder text makes uint.Parse throw.
        /// </summary>
        public void GenerateDisplayExpression() {
            string workingString = this._internalExpressionString;
            this._placeholders.Clear();
            int i = 0;
            int startPhPos = 0;
            int endPhPos = 0;
            while (i < workingString.Length) {
                if (workingString[i] == '[') {
                    startPhPos = i;
                } else if (workingString[i] == ']') {
                    endPhPos = i;
                    string placeholderString = workingString.Substring(startPhPos, endPhPos - startPhPos + 1);
                    char phType = placeholderString[1];
                    uint phId = uint.Parse(placeholderString.Substring(placeholderString.IndexOf('<') + 1, placeholderString.IndexOf('>') - placeholderString.IndexOf('<') - 1));

                    MathExpressionPlaceholderType phTypeVal = MathExpressionPlaceholderType.Channel;
                    if (phType == 'P') {
                        phTypeVal = MathExpressionPlaceholderType.Parameter;
                    } else if (phType == 'M') {
                        phTypeVal = MathExpressionPlaceholderType.MathChannel;
                    }

                    MathExpressionPlaceholder placeholder = new MathExpressionPlaceholder(phTypeVal, phId);
                    string displayPlaceholderString = String.Empty;
                    this._placeholders.Add(placeholder);

                    if (phTypeVal == MathExpressionPlaceholderType.Channel) {
                        // The first channel in any source whose Id equals the number supplies the
                        // label. Parameter and math placeholders, and channels that are not found,
                        // are shown as [].
                        foreach (ScalarChannelSource source in Source.Log.Sources) {
                            foreach (Channel<float> ch in source.Channels) {
                                if (ch.Id == phId) {
                                    displayPlaceholderString = ch.Label; break;
                                }
                            }
                            if (displayPlaceholderString != String.Empty) { break; }
                        }
                    }

                    displayPlaceholderString = "[" + displayPlaceholderString + "]";

                    workingString = workingString.Remove(startPhPos, endPhPos - startPhPos + 1);
                    workingString = workingString.Insert(startPhPos, displayPlaceholderString);

                    int diff = displayPlaceholderString.Length - (endPhPos - startPhPos + 1);
                    i += diff;
                }
                i++;
            }
            this._displayExpressionString = workingString;
        }
        /// <summary>
        /// Replaces the nth bracket pair in the display string with the nth recorded placeholder's
        /// internal text. The labels are never read, so only position matters. Example: "[RPM]*2"
        /// with a recorded channel placeholder for 7 gives "[C&lt;7&gt;]*2". Fewer bracket pairs
        /// than placeholders runs i past the end of the string and throws.
        /// </summary>
        public void GenerateInternalExpression() {
            string workingString = this._displayExpressionString;
            int i = 0;
            foreach (MathExpressionPlaceholder placeholder in this._placeholders) {
                string internalPlaceholder = placeholder.ToString();

                while (workingString[i] != '[') {
                    i++;
                }
                int startPhPos = i;
                while (workingString[i] != ']') {
                    i++;
                }
                int endPhPos = i;
                int diff = internalPlaceholder.Length - (endPhPos - startPhPos + 1);
                workingString = workingString.Remove(startPhPos, endPhPos - startPhPos + 1);
                workingString = workingString.Insert(startPhPos, internalPlaceholder);
                i += diff;
            }
            this._internalExpressionString = workingString;
        }
        public void CalculateSeries(List<double> timeAxis) {

            if (this._internalExpressionString != null && this._internalExpressionString != String.Empty) {
                var expression = new NCalc.Expression(this._internalExpressionString);

                if (!expression.HasErrors()) {
                    bool formulaIsValid = true;
                    try {
                        List<string> usedPlaceholders = new List<string>();
                        // Collects the parameter names NCalc sees for channel placeholders, since
                        // square brackets delimit NCalc parameters. For example, [C<7>] becomes
                        // C<7>. A placeholder used twice is listed twice and is simply set twice
                        // at each point.
                        Regex rgx = new Regex("\\[(C)<\\d+>\\]");
                        foreach (Match match in rgx.Matches(this._internalExpressionString)) {
                            usedPlaceholders.Add(match.Value.Replace("[", string.Empty).Replace("]", string.Empty));
                        }
                        Dictionary<string, Channel<float>> usedChannels = new Dictionary<string, Channel<float>>();
                        foreach (string usedPlaceholder in usedPlaceholders) {
                            uint channelId = uint.Parse(usedPlaceholder.Substring(usedPlaceholder.IndexOf('<') + 1, usedPlaceholder.IndexOf('>') - usedPlaceholder.IndexOf('<') - 1));

                            // When several channels share the id, the last one found is used. When
                            // none matches, the calculation stops before Samples is touched.
                            foreach (ScalarChannelSource source in Source.Log.Sources) {
                                foreach (Channel<float> ch in source.Channels) {
                                    if (ch.Id == channelId) {
                                        usedChannels[usedPlaceholder] = ch;
                                    }
                                }
                            }
                            if (!usedChannels.ContainsKey(usedPlaceholder)) {
                                formulaIsValid = false;
                                break;
                            }

                        }
                        if (formulaIsValid) {
                            // Samples is cleared only after every channel has been found, so a
                            // failed lookup keeps the previous series.
                            Samples.Clear();

                            int timeAxisCount = timeAxis.Count;
                            for (int i = 0; i < timeAxisCount; ++i) {
                                foreach (string usedPlaceholder in usedPlaceholders) {
                                    Channel<float> usedCh = usedChannels[usedPlaceholder];
                                    // Maps point i of N to index floor(i*M/N) in a channel with M
                                    // samples. For example, N=4 and M=2 give indexes 0, 0, 1, 1.
                                    // The long multiply keeps large i*M from overflowing int. An
                                    // empty source channel throws here, and the catch logs it.
                                    double paramVal = usedCh.Samples[(int)(((long)i * usedCh.Samples.Count) / timeAxisCount)];
                                    expression.Parameters[usedPlaceholder] = (object)paramVal;
                                }

                                // Routing the result through its text form turns any numeric type
                                // NCalc returns into a float. A non-numeric result throws and is
                                // logged.
                                float val = float.Parse(expression.Evaluate().ToString());
                                Samples.Add(val);
                            }
                            // Statistics are refreshed against the same time axis before listeners
                            // are told that Samples changed.
                            this.Statistics.Refresh(Samples, timeAxis);
                            RaisePropChanged(nameof(Samples));
                        } else { Datalog.Logger.Error("calc math series (Expr=" + _internalExpressionString + "): not all params cld b reachd"); }
                    } catch (Exception ex) {
                        Datalog.Logger.Error("gen math series:" + ex.Message);
                    }
                } else { Datalog.Logger.Error("calc math series (Expre=" + _internalExpressionString + "): internal expr str invalid"); return; }
            } else { Datalog.Logger.Error("calc math series (Expre=" + _internalExpressionString + "): empty internal expr str"); }
        }
        private void FormatDisplayExpression() {

        }
        public void insertExpressionInToDB() {
            Pritatia.Efi.Controls.TestApp.DBService.DBMiddleware(InternalExpressionString);
        }
    }

    /// <summary>
    /// Fills scale and format defaults only where the record left them null: format F2, empty
    /// units, range 0 to 99999, smoothing 0 and autoscale off. MinDescription and MaxDescription go
    /// through double.Parse, so non-numeric text makes the constructor throw.
    /// </summary>
    public abstract class ScalarChannel : Channel<float> {

        public ScalarChannel(uint id, ScalarChannelSource parent, Channel dbChannelInfo)
            : base(id, parent, dbChannelInfo) {
            
            if (dbChannelInfo is Pritatia.Efi.Database.Objects.ScalarChannel scalarChannel) {
                _min = double.Parse(scalarChannel.MinDescription);
                _max = double.Parse(scalarChannel.MaxDescription);
                _units = scalarChannel.Units;
                _format = scalarChannel.Format;
            }
            _format = _format ?? "F2";
            _units = _units ?? string.Empty;
            _min = _min ?? 0;
            _max = _max ?? 99999;
            _smoothing = _smoothing ?? 0;
            _autoScale = _autoScale ?? false;
        }

        public override string ToString() {
            return base.ToString() + $"[{_min},{_max}]asc:{Utility.BoolToString(_autoScale)}axv:{Utility.BoolToString(_axisVisible)}";
        }
    }
}
