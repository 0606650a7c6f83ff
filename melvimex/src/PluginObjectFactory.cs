/*
 * Builds plugin objects by reflection from a class name in a given assembly, creating each one
 * under a lock on the factory. The constructor creates one instance without a resource only to
 * copy its Info. Subclasses create another such instance to read their own metadata. A plugin
 * resource is made lazily by the first instance that asks for one and is then shared by all later
 * instances from the same factory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace melvimex
{
    public class PluginObjectFactory
    {
        protected String className;
        protected System.Reflection.Assembly thisAssembly;
        protected PluginResource pluginResource;

        public PluginInfo Info;

        public PluginObjectFactory(System.Reflection.Assembly assembly, String class_name)
        {
            className = class_name;
            thisAssembly = assembly;
            pluginResource = null;

            // If the assembly cannot build the class, the CriticalError from CreateInstance
            // escapes the constructor, so no factory exists for a class that cannot be
            // instantiated.
            PluginObject instance = CreateInstance(false);
            Info= instance.Info;
        }

        /// <summary>
        /// Create instance to which assembly and class name specified member variable point.
        /// </summary>
        /// <returns>Instance object of plugin.</returns>
        public virtual PluginObject CreateInstance()
        {
            return CreateInstance(true);
        }
        public virtual PluginObject CreateInstance(bool need_plugin_resource)
        {
            PluginObject instance;
            try
            {
                // The lock makes the null check and assignment of pluginResource atomic, so
                // concurrent callers cannot each create a separate resource.
                Monitor.Enter(this);

                // Assembly.CreateInstance returns null when the type is not found, which fails on
                // the next line and ends up wrapped by the catch below.
                instance = (PluginObject)thisAssembly.CreateInstance(className);
                instance.Factory = this;
                if (need_plugin_resource)
                {
                    // Only the first call with need_plugin_resource true creates the resource;
                    // every later instance receives the same object.
                    if (pluginResource == null)
                    {
                        pluginResource = instance.CreatePluginResource();
                    }
                    instance.SetPluginResource(pluginResource);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad cast, is rethrown as CriticalError with the
                // original as its inner exception.
                throw new CriticalError("cannot create plugin instance.", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }

            return instance;
        }
        public virtual System.Windows.UIElement CreateIcon()
        {
            // The icon comes from a throwaway instance that never gets the shared resource.
            return CreateInstance(false).CreateIcon();
        }

        
    }

    /// <summary>
    /// Class which has a type of FileSourcePlugin and handles class name and parameters of it.
    /// </summary>
    public class FileSourcePluginFactory:PluginObjectFactory
    {
		private List<string>    extList;
		private int				priorityValue;
		private int				integratedCodecPriorityValue;

        public FileSourcePluginFactory(System.Reflection.Assembly assembly, String class_name)
            : base(assembly, class_name)
        {
            // This cast runs outside CreateInstance, so a class that is not a FileSourceElement
            // throws InvalidCastException here rather than CriticalError.
            FileSourceElement fs = (FileSourceElement)CreateInstance(false);
            this.ExtList                    = fs.CreateExtList();
            this.priority                   = fs.defaultPriority;
            this.integratedCodecPriority    = fs.integratedCodecPriority;
        }
        public virtual List<string> ExtList { get { return extList; } set { extList = value; } }
        public virtual int priority { get { return priorityValue; } set { this.priorityValue = value; } }
        public virtual int integratedCodecPriority { get { return integratedCodecPriorityValue; } set { this.integratedCodecPriorityValue = value; } }
    }


    /// <summary>
    /// Class in which Factory of EffectPlugin is controlled.
    /// </summary>
    public class EffectPluginFactory : PluginObjectFactory
    {
        string charCodeValue;
        readonly double priority;

        public EffectPluginFactory(System.Reflection.Assembly assembly, String class_name, double priority)
            : base(assembly, class_name)
        {
            // The priority is fixed at construction and is exposed read-only through Priority.
            this.priority = priority;
            EffectElement effect = (EffectElement)CreateInstance(false);
            this.charCode = effect.Info.CharCode;
        }
        public virtual string charCode { get { return charCodeValue; } set { this.charCodeValue = value; } }
        public double Priority { get { return priority; } }
    }


    public class CaptorPluginFactory : PluginObjectFactory
    {
        public CaptorPluginFactory(System.Reflection.Assembly assembly, String class_name)
            : base(assembly, class_name)
        {
            PluginObject instance = CreateInstance(false);
        }
    }
}
