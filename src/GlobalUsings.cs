// The usings that many files of the app lean on without importing them.
global using System.Collections.ObjectModel;
global using System.Collections.Specialized;
global using System.Runtime.CompilerServices;
global using CommunityToolkit.Mvvm.ComponentModel;
global using CommunityToolkit.Mvvm.Input;
global using Microsoft.Extensions.Logging;
