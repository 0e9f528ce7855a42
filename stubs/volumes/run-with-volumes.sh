#!/usr/bin/env bash
# Stand-in for the machine's disks (a device, not rebuilt here): runs one command that sees the
# given folders, and no other, as its drives (DriveInfo.GetDrives() under Mono). In a mount
# namespace of its own it bind-mounts over its mountinfo a copy without the line of "/" (Mono lists
# "/" while that line is there, whatever its type) and with each folder as an ext4 disk; then it
# execs the command under the same pid (Mono lists only mounts whose source is a path). Needs
# root. Folder names must hold no white space.
# Usage: stubs/volumes/run-with-volumes.sh FOLDER [FOLDER ...] -- COMMAND [ARG ...]
set -e
if [ -z "$STANDIN_FOLDERS" ]; then
    folders=""
    while [ $# -gt 0 ] && [ "$1" != "--" ]; do
        folders="$folders $(realpath "$1")"
        shift
    done
    shift || true
    if [ -z "$folders" ] || [ $# -eq 0 ]; then
        echo "usage: $0 FOLDER [FOLDER ...] -- COMMAND [ARG ...]" >&2
        exit 2
    fi
    STANDIN_FOLDERS="$folders" exec unshare -m "$0" "$@"
fi
info=$(mktemp)
awk -v folders="$STANDIN_FOLDERS" '
    $5 != "/" { print }
    END { n = split(folders, f, " "); for (i = 1; i <= n; i++) printf "%d 1 254:0 / %s rw - ext4 /dev/stand-in rw\n", 90 + i, f[i] }
' "/proc/$$/mountinfo" > "$info"
mount --bind "$info" "/proc/$$/mountinfo"
unset STANDIN_FOLDERS
exec "$@"
