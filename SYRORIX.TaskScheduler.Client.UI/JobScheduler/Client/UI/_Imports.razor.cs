/*
 * Empty component class; the namespaces it imports are its only content, and it has no members.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Blazored.Toast;
using TorviLix.BlazorFluentUI.Components;
namespace SYRORIX.JobScheduler.Client.UI;

public class _Imports : ComponentBase
{
}
