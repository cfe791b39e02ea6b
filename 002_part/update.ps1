# Installs the client from the archive Setup extracts: unpacks it into
# LocalApplicationData\Programs\Practice2027\<first 12 lower-case hex of its SHA-256>\ and creates the
# desktop shortcut. Any error stops the script with a non-zero exit code.
param([Parameter(Mandatory = $true)][string]$Archive)
$ErrorActionPreference = 'Stop'
$id = (Get-FileHash -LiteralPath $Archive -Algorithm SHA256).Hash.Substring(0, 12).ToLowerInvariant()
$target = [IO.Path]::Combine([Environment]::GetFolderPath('LocalApplicationData', 'Create'), 'Programs', 'Practice2027', $id)
Expand-Archive -LiteralPath $Archive -DestinationPath $target -Force
$exe = Join-Path $target '技能高考客户端.exe'
$desktop = [Environment]::GetFolderPath('Desktop')
if ([Environment]::OSVersion.Platform -eq 'Win32NT') {
    $link = (New-Object -ComObject WScript.Shell).CreateShortcut((Join-Path $desktop '技能高考客户端.lnk'))
    $link.TargetPath = $exe; $link.WorkingDirectory = $target; $link.Save()
} elseif ($desktop) {
    # Elsewhere the client runs under Mono, so a freedesktop launcher takes the shortcut's place.
    $entry = "[Desktop Entry]`nType=Application`nName=技能高考客户端`nPath=$target`nExec=env MONO_IOMAP=all mono `"$exe`"`n"
    [IO.File]::WriteAllText((Join-Path $desktop '技能高考客户端.desktop'), $entry)
}
exit 0
