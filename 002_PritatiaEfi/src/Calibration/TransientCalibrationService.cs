/*
 * Builds an in-memory view of one master calibration from the scratch parameter group of each
 * controller, without the database. The constructor walks every controller key of the stream
 * providers, copies its scratch into memory, reads from it a participation descriptor, an optional
 * master calibration and the controller calibration, and caches that calibration per controller.
 * The newest master found becomes MasterCalibration, the descriptors' master revisions become
 * MasterRevision, and each descriptor's calibration revision becomes a ControllerCalibration.
 * OpenCalibration later pairs a cached calibration with its translation table and stream provider,
 * so it depends on that constructor pass.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.Sdk;
using System.Linq;
namespace Pritatia.Efi.Calibration
{
    public class TransientCalibrationService : ICalibrationService
    {
        /// <summary>
        /// Controller modules mapped to the stream providers that hold their calibration groups;
        /// read both while building and when opening an instance.
        /// </summary>
        private CalibrationImportStreamProviders _streamProviders;
        private IPritatiaLogger _logger;
        /// <summary>
        /// Only used by OpenCalibration to find a controller's translation table.
        /// </summary>
        private ITranslationProvider _translationProvider;
        /// <summary>
        /// Filled once per controller in GetTransientMasterCalibration; OpenCalibration reads it by
        /// module, so every module with a ControllerCalibration also has an entry here.
        /// </summary>
        private Dictionary<PritatiaModule, Objects.Calibration> _calibrationCache;

        /// <summary>
        /// Null when no controller's scratch held a master calibration.
        /// </summary>
        public MasterCalibration MasterCalibration { get; protected set; }
        /// <summary>
        /// Empty revision when no descriptor named a master revision.
        /// </summary>
        public CalibrationRevision MasterRevision { get; protected set; }

        public TransientCalibrationService(CalibrationImportStreamProviders streamProviders,
                                            ITranslationProvider translationProvider,
                                            IPritatiaLogger logger)
        {
            _streamProviders = streamProviders;
            // The logger is set before the master is built because the build logs warnings and
            // errors through it.
            _logger = DebugLogger.SafeLogger(logger);
            _translationProvider = translationProvider;
            // All controller streams are read here, so a controller without a calibration or
            // descriptor makes the constructor throw.
            MasterCalibration = GetTransientMasterCalibration(out var masterRevision);
            MasterRevision = masterRevision;
        }

        /// <summary>
        /// Picks between two master calibration candidates: a null next keeps current, a null
        /// current takes next, and with both it warns and keeps the later Modified time.
        /// </summary>
        private MasterCalibration SelectMasterCal(MasterCalibration current, MasterCalibration next)
        {
            if (next != null)
            {
                if (current == null)
                {
                    return next;
                }
                _logger.Warning($"Found two master cal descriptors {current}:{next}");
                // Strictly greater, so on equal times the earlier controller's master stays, e.g.
                // current 100 and next 100 keep current.
                if (next.Modified > current.Modified)
                {
                    return next;
                }
            }
            return current;
        }
        public void DeleteRevision(Snapshot revision, bool removePerm = false)
        {
            throw new NotImplementedException();
        }

        public void DeleteMasterRevision(MasterSnapshot revision, bool recursive, bool removePerm = false)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns the chosen master and, through masterRevision, the merged master revision; it
        /// also creates _calibrationCache, which the loop fills.
        /// </summary>
        private MasterCalibration GetTransientMasterCalibration(out CalibrationRevision masterRevision)
        {
            //
            // Start with no master calibration object
            //
            MasterCalibration masterCal = null;
            //
            // Anticipate no Master Revision
            //
            masterRevision = new CalibrationRevision();
            //
            // We'll create a calibration cache as we parse the calibrations
            //
            _calibrationCache = new Dictionary<PritatiaModule, Objects.Calibration>();
            //
            // Make the list we'll add to the transient master cal object
            //
            var controllerCalibrations = new List<ControllerCalibration>();

            //
            // ParseControllerStreams
            //
            foreach (var controller in _streamProviders.Keys)
            {
                var streamProvider = _streamProviders.GetControllerCalibrationStream(controller);

                // Failures inside parsing are logged there and show up here only as null results.
                Objects.Calibration cal = ParseControllerStreams(controller, streamProvider, out var mcpd, out var proposedMaster);
                
                // A single controller with no calibration or descriptor aborts the whole load with
                // a general Exception naming that controller.
                if (cal == null || mcpd == null)
                {
                    _logger.Warning($"Item not found Cal:{cal} || Participation:{mcpd}");
                    throw new Exception($"Item not found: Cal:{cal} || Participation:{mcpd}: in {controller}");
                }

                //
                // This should be the same for all controllers!
                //
                masterCal = SelectMasterCal(masterCal, proposedMaster);

                // An empty descriptor revision is ignored; the first non-empty one is taken, and a
                // later different one is warned about and replaces it, so with A at R1 and B at R2
                // the result is R2.
                if (!mcpd.MasterRevision.IsEmpty)
                {
                    if (masterRevision.IsEmpty)
                    {
                        masterRevision = mcpd.MasterRevision;
                    }
                    else
                    {
                        if (mcpd.MasterRevision != masterRevision)
                        {
                            _logger.Warning($"Master Mismatch!!! {mcpd.MasterRevision} != {masterRevision}");
                        }
                        masterRevision = mcpd.MasterRevision;
                    }
                }
                // The controller is identified by product and serial, which OpenCalibration later
                // uses to find its module again.
                var upi = new UserProductInstance(controller.Product, controller.Serial);
                // The revision stored here is what OpenCalibration matches against.
                controllerCalibrations.Add(new ControllerCalibration(mcpd.CalibrationRevision, upi));

                //
                // Cache the cal so we don't need to parse again...
                //
                _calibrationCache.Add(controller, cal);

            }
            // With no master found, the controller list is dropped and the method returns null.
            if (masterCal != null)
            {
                masterCal.ControllerCalibrations = controllerCalibrations;
            }
            return masterCal;
        }

        /// <summary>
        /// Returns an in-memory copy of the controller's UserScratch stream positioned at 0, or
        /// null when there is none or getting it failed; the caller owns the copy.
        /// </summary>
        private Stream GetScratchStream(ICalibrationStreamProvider streamProvider, PritatiaModule controller)
        {
            Stream masterStream = null;
            Stream scratchStream = null;
            try
            {
                var stream = streamProvider.GetStream(Sdk.ParameterGroups.UserScratch);
                if (stream != null)
                {
                    masterStream = new MemoryStream();
                    // The copy lets the source stream be closed right away while parsing proceeds
                    // from memory.
                    stream.CopyTo(masterStream);
                    // CopyTo leaves the copy at its end, so without the rewind the reader would
                    // find no data.
                    masterStream.Position = 0;
                    scratchStream = stream;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, leaving the caller to treat a null result
                // as no scratch.
                _logger.Error($"Getting Scratch for Transient cal:" + ex.Message);
            }
            finally
            {
                // Runs after success too, so only the memory copy outlives this method.
                if (scratchStream != null)
                {
                    try
                    {
                        scratchStream.Close();
                        scratchStream.Dispose();
                    }
                    catch { }
                }
            }
            return masterStream;
        }

        /// <summary>
        /// Reads one controller's scratch and returns its calibration, giving the participation
        /// descriptor and any master through the out parameters; all three stay null when there is
        /// no scratch.
        /// </summary>
        private Objects.Calibration ParseControllerStreams(PritatiaModule controller, ICalibrationStreamProvider streamProvider, out MasterParticipationDescriptor mcpd, out MasterCalibration master)
        {
            master = null;
            mcpd = null;
            Objects.Calibration cal = null;

            Stream masterStream = null;
            try
            {
                masterStream = GetScratchStream(streamProvider, controller);

                if (masterStream != null)
                {
                    //
                    // Read the scratch
                    //
                    mcpd = ScratchContents.Read(masterStream, out master, out cal, _logger);


                }
            }
            catch (Exception ex)
            {
                _logger.Error($"parsing scratch:" + ex.Message);
            }
            finally
            {
                if (masterStream != null)
                {
                    // The copy is disposed whether reading worked or not, so the parsed objects
                    // must not need it afterwards.
                    masterStream.Dispose();
                }
            }
            return cal;
        }

        /// <summary>
        /// Reads the calibration object from the start of a scratch stream with the Host platform
        /// target and puts the stream back where it was, so a caller mid-read is unaffected; a null
        /// stream gives null.
        /// </summary>
        private Objects.Calibration GetCalibration(Stream scratchStream)
        {
            if (scratchStream == null)
            {
                return null;
            }
            var pos = scratchStream.Position;
            scratchStream.Position = 0;
            PritatiaObjectReader calReader = new PritatiaObjectReader(scratchStream, PlatformTarget.Host, null);
            // The as cast yields null for anything that is not an Objects.Calibration.
            var cal = calReader.Pick(SystemObjectId.CalibrationOid) as Objects.Calibration;
            scratchStream.Position = pos;
            return cal;
        }

        public void AddController(MasterCalibration masterCal, UserProductInstance controller, Objects.Calibration cal)
        {
            throw new NotImplementedException();
        }

        public void AddParameterGroup(CalibrationInstance calInstance, ParameterGroups grp, PritatiaHash hash, bool throwExceptionOnExistingGroup = true)
        {
            throw new NotImplementedException();
        }

        public CalibrationRevision Archive(CalibrationInstance cal, string description, bool removeExpanded = false)
        {
            throw new NotImplementedException();
        }

        public CalibrationRevision Archive(CalibrationRevision id)
        {
            throw new NotImplementedException();
        }

        public void CleanUp(bool archiveAllWip)
        {
            throw new NotImplementedException();
        }

        public Objects.Calibration CopyFrom(CalibrationRevision from, out Snapshot newInitialSnapshot, string name = null, string description = null)
        {
            throw new NotImplementedException();
        }

        public void Delete(PritatiaUUID calId, bool removePerm = false)
        {
            throw new NotImplementedException();
        }

        public bool Exists(PritatiaUUID id, out Objects.Calibration existingCal)
        {
            throw new NotImplementedException();
        }

        public bool Exists(CalibrationRevision rev, out Snapshot existingRevision)
        {
            throw new NotImplementedException();
        }

        public void Expand(CalibrationRevision rev, bool overwriteAnyWorking = false)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<MasterCalibration> GetAllMasterCalibrations()
        {
            throw new NotImplementedException();
        }

        
        public MasterCalibration GetMasterCalibration(CalibrationRevision rev)
        {
            throw new NotImplementedException();
        }

        public MasterCalibration GetMasterCalibration(CalibrationImportStreamProviders controllerStreams, out CalibrationRevision revision)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PritatiaUUID> ListCals(bool expandedOnly = false)
        {
            throw new NotImplementedException();
        }

        public CalibrationRevision NewMasterCalibration(INewCalibrationAttributeProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a calibration instance for the controller whose calibration revision equals rev,
        /// or returns null when there is no master or no such controller.
        /// </summary>
        public CalibrationInstance OpenCalibration(CalibrationRevision rev, ICalibrationStreamProvider streamProvider = null)
        {
            CalibrationInstance instance = null;
            if (MasterCalibration != null)
            {
                // If several controllers share the revision, the first in list order is used.
                var cc = MasterCalibration.ControllerCalibrations.FirstOrDefault(c => c.CalibrationRevision == rev);
                if (cc == null)
                {
                    return null;
                }
                var controller = cc.Controller;
                // First throws InvalidOperationException if no module matches the controller's
                // product and serial.
                var hwModule = _streamProviders.Keys.First(hm => hm.Product == controller.Product && hm.Serial == controller.Serial);
                // The indexer throws KeyNotFoundException if the module has no cached calibration.
                var cal = _calibrationCache[hwModule];
                // The translation table is chosen by the module's product and HTT version.
                var ttbl = _translationProvider.Locate(hwModule.Product, new HTTVersion(hwModule.HttVersion));
                // The instance gets this service's stream provider for that module.
                instance = new CalibrationInstance(cal, cc.CalibrationRevision, ttbl, _streamProviders[hwModule]);
            }
            return instance;

        }

        public CalibrationInstance OpenCalibration(PritatiaUUID id, bool restoreIfNecessary = true, ICalibrationStreamProvider streamProvider = null)
        {
            throw new NotImplementedException();
        }

        public void RemoveController(MasterCalibration masterCal, UserProductInstance controller)
        {
            throw new NotImplementedException();
        }
        public void RemoveParameterGroup(CalibrationInstance calInstance, ParameterGroups grp)
        {
            throw new NotImplementedException();
        }
        public void TuneWithParameterStream(object masterCalOrCalNotSure, ParameterStreamReader parameterStream)
        {
            throw new NotImplementedException();
        }

        public void ExpandTo(CalibrationRevision targetRev, string targetPath)
        {
            throw new NotImplementedException();
        }

        public void DeleteMaster(PritatiaUUID calId, bool recursive, bool removePerm = false)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<CalibrationRevision> GetMasterRevisions(PritatiaUUID masterCalibrationId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<CalibrationRevision> GetMasterRevisionsWithTags(PritatiaUUID masterCalibrationId, List<Tag> tags)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<CalibrationRevision> GetRevisions(PritatiaUUID calibrationId)
        {
            throw new NotImplementedException();
        }

        public CalibrationRevision NewMasterCalibration(INewCalibrationAttributeProvider attrProvider, ICalibrationProvider calProvider)
        {
            throw new NotImplementedException();
        }

        public Objects.Calibration CopyFrom(CalibrationInstance from, out Snapshot newInitialSnapshot, string name = null, string description = null)
        {
            throw new NotImplementedException();
        }
    }
}
