"""Stand-in for the Windows host: the state of one PC, kept outside the repository.

machine.json (or the file WINFLOW_MACHINE names) describes the PC; it is copied to
WINFLOW_MACHINE_STATE (default ~/.local/state/winflow/machine.json), which powershell and winget
then read and change. Editing the description replaces that copy at the next call.
"""
import json
import os
import shutil
import sys

HERE = os.path.dirname(os.path.abspath(__file__))
SOURCE = os.environ.get("WINFLOW_MACHINE") or os.path.join(HERE, "machine.json")
STATE = os.environ.get("WINFLOW_MACHINE_STATE") or os.path.expanduser("~/.local/state/winflow/machine.json")


def load():
    if not os.path.exists(STATE) or os.path.getmtime(SOURCE) > os.path.getmtime(STATE):
        os.makedirs(os.path.dirname(STATE) or ".", exist_ok=True)
        shutil.copyfile(SOURCE, STATE)
    try:
        with open(STATE, encoding="utf-8") as f:
            return json.load(f)
    except ValueError as error:
        print(f"The machine state {STATE} cannot be read: {error}", file=sys.stderr)
        sys.exit(1)


def save(machine):
    tmp = STATE + ".tmp"
    with open(tmp, "w", encoding="utf-8") as f:
        json.dump(machine, f, indent=2)
    os.replace(tmp, STATE)
