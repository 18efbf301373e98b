# Sample hardware test scenario: lists the porting kit builds in the build root and the platforms
# each one built, into PKTest.log beside this script.
$root = Split-Path $PSScriptRoot -Parent
$lines = foreach ($build in Get-ChildItem $root -Directory | Where-Object Name -Match '^\d+$') {
    $platforms = Get-ChildItem (Join-Path $build.FullName 'Install/BuildOutput') -Directory -ErrorAction SilentlyContinue |
        Where-Object Name -NE 'Logs' | ForEach-Object Name
    "build $($build.Name): $($platforms -join ', ')"
}
$lines | Set-Content (Join-Path $PSScriptRoot 'PKTest.log')
$lines
