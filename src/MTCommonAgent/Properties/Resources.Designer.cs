namespace PRIRONOR.Common.AgentService.Properties {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifier votre fichier .ResX, puis réexécuter ResGen
    // avec l'option /str ou régénérer votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PRIRONOR.Common.AgentService.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Setting name=&quot;TempFileDays&quot; serializeAs=&quot;String&quot;&gt;
        ///      &lt;value&gt;7&lt;/value&gt;
        ///    &lt;/Setting&gt;
        ///    &lt;Setting name=&quot;AutoBackup&quot; serializeAs=&quot;String&quot;&gt;
        ///      &lt;value&gt;True&lt;/value&gt;
        ///    &lt;/Setting&gt;
        ///    &lt;Setting name=&quot;BackupDir&quot; serializeAs=&quot;String&quot;&gt;
        ///      &lt;value&gt;Backup/TempFile&lt;/value&gt;
        ///    &lt;/Setting&gt;.
        /// </summary>
        internal static string GeneralSettings {
            get {
                return ResourceManager.GetString("GeneralSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Section name=&quot;MTCommonAgent&quot; type=&quot;PRIRONOR.Common.AgentService.GeneralSettings&quot; /&gt;.
        /// </summary>
        internal static string MTCommonAgentSettings {
            get {
                return ResourceManager.GetString("MTCommonAgentSettings", resourceCulture);
            }
        }
    }
}
