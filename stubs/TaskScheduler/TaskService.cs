// Stand-in for Windows' Task Scheduler service (the TaskScheduler package drives it over COM,
// which exists only on Windows). It keeps what the installer calls: a task registered from XML
// is stored as <name>.xml in the folder that TASKSCHEDULER_TASKS names (by default Tasks under
// the local application data folder).
using System;
using System.IO;
using System.Xml;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation
    {
        CreateOrUpdate = 6
    }

    public enum TaskLogonType
    {
        InteractiveToken = 3
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder
        {
            get { return new TaskFolder(); }
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private static string TasksFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("TASKSCHEDULER_TASKS");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tasks")
                    : folder;
            }
        }

        /// <summary>
        /// Refuses a definition that is not well-formed XML, as the service does; otherwise stores
        /// it under the task's name, replacing a task of that name.
        /// </summary>
        public void RegisterTask(string path, string xmlText, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            XmlDocument definition = new XmlDocument();
            definition.LoadXml(xmlText);
            Directory.CreateDirectory(TasksFolder);
            definition.Save(Path.Combine(TasksFolder, path + ".xml"));
        }
    }
}
