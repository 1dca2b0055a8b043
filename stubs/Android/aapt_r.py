#!/usr/bin/env python3
"""Writes the R.java that aapt made under DIR as a C# Resource class: aapt_r.py DIR NAMESPACE OUT.cs
Each R inner class becomes a nested class named as the Android build names it (id -> Id,
attr -> Attribute), each field a constant with aapt's value."""
import pathlib, re, sys

def main(gen, namespace, out):
    java = next(pathlib.Path(gen).rglob('R.java')).read_text()
    lines = ['// Made by aapt from this part\'s resources (stubs/Android/AndroidResources.targets).',
             f'namespace {namespace}', '{', '    public partial class Resource', '    {']
    for name, body in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', java, re.S):
        nested = 'Attribute' if name == 'attr' else name[0].upper() + name[1:]
        lines += [f'        public partial class {nested}', '        {']
        for field, value in re.findall(r'public static final int (\w+)=(0x[0-9a-fA-F]+|\d+);', body):
            lines.append(f'            public const int {field} = {value};')
        for field, values in re.findall(r'public static final int\[\] (\w+) = \{(.*?)\};', body, re.S):
            lines.append(f'            public static readonly int[] {field} = new int[] {{ {" ".join(values.split())} }};')
        lines += ['        }']
    lines += ['    }', '}', '']
    pathlib.Path(out).write_text('\n'.join(lines))

if __name__ == '__main__':
    main(*sys.argv[1:4])
