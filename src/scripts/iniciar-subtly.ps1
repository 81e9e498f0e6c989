# Starter run by SubtlyLauncher: prepares the engine on the first start and records each start,
# with its arguments, in setup.log in the launcher's state folder. Exits 0, or 1 on any error.
$ErrorActionPreference = 'Stop'

function Write-SetupLog([string]$message) {
    Add-Content -LiteralPath $setupLogPath -Value ((Get-Date -Format 's') + ' ' + $message) -Encoding UTF8
}

try {
    # The launcher's state folder: LocalApplicationData joined with its ProductName.
    $stateDirectory = Join-Path ([Environment]::GetFolderPath('LocalApplicationData', 'Create')) 'Subtly Doblaje 3'
    $enginePath = Join-Path $stateDirectory 'engine.json'
    $setupLogPath = Join-Path $stateDirectory 'setup.log'
    [IO.Directory]::CreateDirectory($stateDirectory) | Out-Null

    if (-not (Test-Path -LiteralPath $enginePath)) {
        Write-SetupLog 'Preparando el motor.'
        ConvertTo-Json @{ preparedAt = (Get-Date -Format 'o') } -Compress |
            Set-Content -LiteralPath $enginePath -Encoding UTF8
    }

    Write-SetupLog ('Inicio con argumentos: ' + (ConvertTo-Json -InputObject @($args) -Compress))
    exit 0
} catch {
    try { Write-SetupLog ('Error: ' + $_) } catch { }
    exit 1
}
