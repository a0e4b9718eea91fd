/*
 * Searches a RAPID task on the controller for persistent and module-level data, either listing
 * every symbol of a data type or fetching one named data instance. Both methods get the task from
 * SpotSystem.Controller and dispose it in finally. Exceptions raised after the task is obtained
 * become a null result, so callers must check for null. For the four spot process types the search
 * is scoped to one module, whose name is kept in a static field. When that search fails, the
 * task's modules are tried in turn, and the field keeps the name of the last module tried, which
 * later calls start from.
 */
using System;
using System.Globalization;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    public static class SymbolSearch
    {
        // The module to be used for Spot properties lookups; will be updated below if no properties found in current module
        private static string _defuserModule = "SWDEFUSR";
        /// <summary>
        /// Returns the task data matching the search criteria.
        /// </summary>
        public static RapidSymbol[] FindDataTypes(string selectedTask, string rapidDataType, SymbolSearchMethod symSearch)
        {
            RapidSymbol[] symbols = null;
            // Obtained outside the try, so a failure here reaches the caller instead of producing
            // null; on every other path the finally disposes the task.
            Task task = SpotSystem.Controller.Rapid.GetTask(selectedTask);

            try
            {
                RapidSymbolSearchProperties properties = RapidSymbolSearchProperties.CreateDefault();
                properties.SearchMethod = symSearch;

                // Starts from the zero value and ORs in both kinds, so persistent variables and
                // variables declared in modules are both matched.
                SymbolTypes symType = new SymbolTypes();
                symType |= SymbolTypes.PersistentVariable;
                symType |= SymbolTypes.VariableInModule;
                properties.SymbolType = symType;

                properties.Recursive = true;
                properties.GlobalRapidSymbol = true;
                properties.LocalRapidSymbol = true;
                properties.IsInUse = false;

                string searchString = rapidDataType;
                symbols = null;

                try
                {
                    // Only these four types are narrowed to a module path; for task "T_ROB1" and
                    // "gundata", with the field at its initial value, the string is
                    // "RAPID/T_ROB1/SWDEFUSR/gundata". Any other type is searched as given.
                    if (rapidDataType == "gundata" || rapidDataType == "forcedata" || rapidDataType == "spotdata" || rapidDataType == "simdata")
                        searchString = String.Format(CultureInfo.InvariantCulture.NumberFormat, "RAPID/{0}/{1}/{2}", selectedTask, _defuserModule, rapidDataType);

                    symbols = task.SearchRapidSymbol(properties, searchString, string.Empty);
                }
                catch (GeneralException)
                {
                    // Retries with each module name in the path until a search returns a non-null
                    // array; for types outside the four, the same unchanged search is simply
                    // repeated once per module.
                    Module[] modules = task.GetModules();
                    if (modules != null)
                    {
                        for (int idx = 0; idx < modules.Length; idx++)
                        {
                            // Once a search has succeeded, the remaining iterations only dispose
                            // their modules.
                            if (symbols == null)
                            {
                                try
                                {
                                    if (rapidDataType == "gundata" || rapidDataType == "forcedata" || rapidDataType == "spotdata" || rapidDataType == "simdata")
                                    {
                                        _defuserModule = modules[idx].Name;
                                        searchString = String.Format(CultureInfo.InvariantCulture.NumberFormat, "RAPID/{0}/{1}/{2}", selectedTask, _defuserModule, rapidDataType);
                                    }

                                    symbols = task.SearchRapidSymbol(properties, searchString, string.Empty);
                                }
                                catch (GeneralException)
                                {
                                    // A failure is rethrown only from the last module, where it
                                    // reaches the outer handler and the method returns null; that
                                    // module is disposed first.
                                    if (idx == modules.Length - 1)
                                    {
                                        modules[idx].Dispose();
                                        throw;
                                    }
                                }
                            }

                            // Every module is disposed whether or not it was searched; the last
                            // one, when it rethrows, is disposed in the catch above instead.
                            modules[idx].Dispose();
                            modules[idx] = null;
                        }
                    }
                }

                // Still null if the task has no modules or every fallback search returned null
                // without throwing.
                return symbols;
            }
            catch (GeneralException)
            {
                // Reached when the last module's search rethrows, as well as for any other
                // controller failure in the try.
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                if (task != null)
                    task.Dispose();

                task = null;
            }
        }

        /// <summary>
        /// Returns the RapidSymbolData that matches the given criteria.
        /// </summary>
        public static RapidData FindRapidData(string selectedTask, string rapidDataType, string searchValue)
        {
            Task task = SpotSystem.Controller.Rapid.GetTask(selectedTask);

            try
            {
                RapidSymbolSearchProperties symProperties = RapidSymbolSearchProperties.CreateDefault();
                // Unlike FindDataTypes, this searches by name, and the global, local and in-use
                // settings keep their defaults.
                symProperties.SymbolType = SymbolTypes.PersistentVariable | SymbolTypes.VariableInModule;
                symProperties.SearchMethod = SymbolSearchMethod.Name;
                symProperties.Recursive = true;

                RapidSymbol[] symbols;
                try
                {
                    // rapidDataType serves as the type filter and searchValue as the symbol name;
                    // if this throws, the search is repeated with no type filter.
                    symbols = task.SearchRapidSymbol(symProperties, rapidDataType, searchValue);
                }
                catch
                {
                    // try an alternative search
                    symbols = task.SearchRapidSymbol(symProperties, string.Empty, searchValue);
                }
                // Takes the first match. A null or empty result throws, and the handlers below
                // turn that into null. A symbol that is not RapidData also gives null through the
                // as cast.
                return symbols[0] as RapidData;
            }
            catch (GeneralException)
            {
                // Also reached when the alternative search in the inner catch throws.
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                if (task != null)
                    task.Dispose();

                task = null;
            }
        }
    }
}
