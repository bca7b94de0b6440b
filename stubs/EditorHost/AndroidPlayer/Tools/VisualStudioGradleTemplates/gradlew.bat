@rem Stand-in for the Gradle wrapper script of the Visual Studio templates: a placeholder, never run.
