// Stand-in for the directory: the domain of this computer, from the <domain> of the store file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class DomainController
    {
        internal DomainController(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class DomainControllerCollection : IEnumerable
    {
        private readonly List<DomainController> m_Controllers;

        internal DomainControllerCollection(List<DomainController> controllers)
        {
            m_Controllers = controllers;
        }

        public int Count
        {
            get { return m_Controllers.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Controllers.GetEnumerator();
        }
    }

    public class Domain
    {
        private readonly string m_Name;

        private Domain(string name, List<DomainController> controllers)
        {
            m_Name = name;
            DomainControllers = new DomainControllerCollection(controllers);
        }

        public DomainControllerCollection DomainControllers { get; private set; }

        /// <summary>The domain that lists this computer as a member or a controller.</summary>
        public static Domain GetComputerDomain()
        {
            // Membership comes from the member and controller lists of the store file, matched to
            // the machine name without case. System.DirectoryServices asks the computer's own
            // domain membership instead. The first listed domain that matches wins.
            string computer = Environment.MachineName;
            return Store.Use(d =>
            {
                foreach (XElement domain in d.Root.Elements("domain"))
                {
                    string name = (string)domain.Attribute("name");
                    List<DomainController> controllers = domain.Elements("controller").Select(c => new DomainController(c.Value)).ToList();
                    bool member = domain.Elements("member").Any(m => string.Equals(m.Value, computer, StringComparison.OrdinalIgnoreCase))
                        || controllers.Any(c => string.Equals(c.Name, computer + "." + name, StringComparison.OrdinalIgnoreCase));
                    if (member)
                    {
                        return new Domain(name, controllers);
                    }
                }
                throw new ActiveDirectoryObjectNotFoundException("The computer is not joined to a domain.");
            }, false);
        }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
