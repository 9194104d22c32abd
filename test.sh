#!/usr/bin/env bash
# Builds, starts the site as start.sh does, runs the tests of tests/ against it, then stops it; exits with their status.
source "$(dirname "$0")/start.sh" --background
dotnet test tests -nologo
