/*
 * Saves, restores and clears the layouts of a Syncfusion Ribbon and DockingManager in two XML
 * files. Both files sit in a directory given once to the constructor. Each public method handles
 * the ribbon first and then the docking manager in separate try blocks. A failure in either is
 * only passed to Alerts.Debug and never stops the other. A missing file turns loading into a
 * no-op, so the control keeps its current layout.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using LorsaRix.MelveRio;
using Syncfusion.Windows.Tools.Controls;

namespace BeldaZa.Helper
{
    /// <summary>
    ///     This class is used to save and load state settings for a Syncfusion Ribbon.
    ///     And a Syncfusion DockingManager on a Window.
    /// </summary>
    internal class WindowStatePersistence
    {
        private readonly string _ribbonSettingsFile;
        private readonly string _dockSettingsFile;

        public WindowStatePersistence(string dir)
        {
            // The directory is not created here; if it is missing, saving throws and the error is
            // only logged.
            _ribbonSettingsFile = Path.Combine(dir, "RibbonState.xml");
            _dockSettingsFile = Path.Combine(dir, "DockingState.xml");
        }

        public void LoadState(Ribbon ribbon, DockingManager dockingManager)
        {
            try
            {
                LoadState(ribbon);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }

            try
            {
                LoadState(dockingManager);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }
        }


        public void SaveState(Ribbon ribbon, DockingManager dockingManager)
        {
            try
            {
                SaveState(ribbon);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }

            try
            {
                SaveState(dockingManager);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }
        }

        public void ResetState(Ribbon ribbon, DockingManager dockingManager)
        {
            try
            {
                ResetState(ribbon);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }

            try
            {
                ResetState(dockingManager);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }
        }

        private void LoadState(Ribbon ribbon)
        {
            if (!File.Exists(_ribbonSettingsFile))
                return;
            // The whole file is read into a string first, so no file handle stays open while the
            // ribbon parses it.
            using (var reader = new StringReader(File.ReadAllText(_ribbonSettingsFile)))
                ribbon.LoadRibbonState(reader);
        }

        private void SaveState(Ribbon ribbon)
        {
            // FileMode.Create truncates any earlier file, so the new XML fully replaces the old
            // layout.
            using (var stream = new FileStream(_ribbonSettingsFile, FileMode.Create))
            using (var writer = XmlWriter.Create(stream))
                ribbon.SaveRibbonState(writer);
        }

        private void ResetState(Ribbon ribbon)
        {
            // The file is deleted before the reset, so the next LoadState finds nothing and the
            // default layout stays.
            if (File.Exists(_ribbonSettingsFile))
                File.Delete(_ribbonSettingsFile);
            ribbon.ResetRibbonState();
        }

        private void LoadState(DockingManager dockingManager)
        {
            if (!File.Exists(_dockSettingsFile))
                return;
            using (var reader = new StringReader(File.ReadAllText(_dockSettingsFile)))
                dockingManager.LoadDockState(reader);
        }

        private void SaveState(DockingManager dockingManager)
        {
            using (var stream = new FileStream(_dockSettingsFile, FileMode.Create))
            using (var writer = XmlWriter.Create(stream))
                dockingManager.SaveDockState(writer);
        }

        private void ResetState(DockingManager dockingManager)
        {
            if (File.Exists(_dockSettingsFile))
                File.Delete(_dockSettingsFile);
            // The docking file was deleted just before, so the next load keeps the default docking
            // layout.
            dockingManager.ResetState();
        }
    }
}
